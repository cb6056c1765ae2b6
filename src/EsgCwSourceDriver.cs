/*
 * Provides a CW signal source by choosing, at construction, one of three source drivers from the
 * model field of the instrument's identity reply. Amplitude, frequency, leveling, preset, RF
 * state, attenuator hold and reference state are then passed through to that driver. The model
 * test runs once, so the chosen driver stays fixed for the object's lifetime. Amplitude resolving
 * is answered here on top of the driver's amplitude property rather than by the driver itself.
 */
using System;
using System.Linq;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers;
using Agilent.Etms.DutDrivers.SS;

namespace Agilent.Etms.MeasurementDrivers
{
    public class EsgCwSourceDriver : InstrumentBase, ICwSource
    {
        EsgCompatibleDutBase mSource = null;
        public EsgCwSourceDriver(IDirectIO directIO)
            : base(directIO)
        {
            string secondPart = "0";
            // The *IDN? reply is comma-separated, and its second field is taken as the model. If
            // there is no second field, the index throws, the empty catch ignores it and
            // secondPart keeps its starting value "0". That value matches no model and leads to
            // the exception below.
            string[] lines = QueryDevice("*IDN?").Split(',');
            try
            {
                secondPart = lines[1].Trim();
            }
            catch { }
            // The substring checks run in this order and the first match wins. A model that
            // contains none of the three substrings throws, so construction fails instead of
            // leaving mSource null.
            if (secondPart.Contains("N51")) mSource = new MxgDutDriver(directIO);
            else if (secondPart.Contains("E82")) mSource = new PsgDutDriver(directIO);
            else if (secondPart.Contains("E4")) mSource = new EsgDutDriver(directIO);
            else throw new Exception(String.Format("{0} is not a supported model number for the EsgCwSourceDriver",secondPart));
        }

        public EsgCompatibleDutBase Source { get { return mSource; } }
        #region ICwSource

        #region IAmplitudeSetter Members

        public virtual double Amplitude_dBm
        {
            get { return Source.Amplitude_dBm; }
            set { Source.Amplitude_dBm = value; }
        }

        #endregion

        #region IFrequencySetter Members

        public virtual double Frequency_MHz
        {
            get { return Source.Frequency_MHz; }
            set { Source.Frequency_MHz = value; }
        }

        #endregion

        #region IUnleveled Members

        public virtual bool IsUnleveled { get { return Source.IsUnleveled; } }

        #endregion   

        #region IPreset Members

        public virtual void PowerOnPreset() { Source.PowerOnPreset(); }

        public virtual void Preset() { Source.Preset(); }

        #endregion

        #region IRFState Members

        public virtual bool RFState
        {
            set { Source.RFState = value; }
            get { return Source.RFState; }
        }

        #endregion

        #region IAmplitudeResolver Members

        /// <summary>
        /// true, if the resolved amplitude is out of the specified tolerance
        /// </summary>
        public virtual bool ResolveAmplitude(double desiredAmplitude_dBm, double tolerance_dB, out double finalAmplitude_dBm)
        {
            // Writes the amplitude, then reads it back from the driver into finalAmplitude_dBm.
            // The method returns false in every case, whatever tolerance_dB is.
            Amplitude_dBm = desiredAmplitude_dBm;
            finalAmplitude_dBm = Amplitude_dBm;

            return false;
        }

        #endregion

        #region IRFPath Members

        /// <summary>
        /// Specifies the RF path. Examples include "Hi", "Lo", "MW", "MW1", etc.
        /// 
        /// The valid options depend on the type of source used, and are spelt as they are expected.
        /// Usually, this is obtained by making an appropriate drivers selection.
        /// </summary>
        public virtual string RFPath { set { } get { return ""; } }

        #endregion

        #region IAttenuatorHold Members

        public virtual bool AttenuatorHoldState
        {
            set { Source.AttenHoldState = value; }
            get { return Source.AttenHoldState; }
        }

        #endregion

        /// <summary>
        /// Inverts the driver's internal-reference state: the result is true when the internal
        /// reference is off.
        /// </summary>
        public bool LockedToExternalReference { get { return !Source.FrequencyInternalReferenceState; } }
        #endregion
    }
}
