// Small working replacement for the signal-generator drivers of a device-driver library this
// repository does not have: each member sends the signal generator's SCPI and reads back its answer.
using System.Globalization;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.DutDrivers.SS
{
    /// <summary>
    /// Signal generator that speaks the ESG command set.
    /// </summary>
    public abstract class EsgCompatibleDutBase : InstrumentBase
    {
        protected EsgCompatibleDutBase(IDirectIO directIO)
            : base(directIO)
        {
        }

        public double Amplitude_dBm
        {
            get
            {
                double amplitude_dBm;
                QueryDevice("POW?", out amplitude_dBm);
                return amplitude_dBm;
            }
            set { WriteDevice(string.Format(CultureInfo.InvariantCulture, "POW {0} dBm", value)); }
        }

        /// <summary>
        /// Set in MHz; the generator answers in Hz.
        /// </summary>
        public double Frequency_MHz
        {
            get
            {
                double frequency_Hz;
                QueryDevice("FREQ?", out frequency_Hz);
                return frequency_Hz / 1e6;
            }
            set { WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ {0} MHz", value)); }
        }

        /// <summary>
        /// True when the questionable-power condition register is not zero.
        /// </summary>
        public bool IsUnleveled
        {
            get
            {
                int condition;
                QueryDevice("STAT:QUES:POW:COND?", out condition);
                return condition != 0;
            }
        }

        public void PowerOnPreset()
        {
            WriteDevice("SYST:PRES:PERS");
        }

        public void Preset()
        {
            WriteDevice("SYST:PRES");
        }

        public bool RFState
        {
            get
            {
                int state;
                QueryDevice("OUTP?", out state);
                return state == 1;
            }
            set { WriteDevice(value ? "OUTP ON" : "OUTP OFF"); }
        }

        /// <summary>
        /// The attenuator is held when its automatic mode is off.
        /// </summary>
        public bool AttenHoldState
        {
            get
            {
                int auto;
                QueryDevice("POW:ATT:AUTO?", out auto);
                return auto == 0;
            }
            set { WriteDevice(value ? "POW:ATT:AUTO OFF" : "POW:ATT:AUTO ON"); }
        }

        public bool FrequencyInternalReferenceState
        {
            get { return QueryDevice("ROSC:SOUR?").Trim() == "INT"; }
        }
    }

    public class MxgDutDriver : EsgCompatibleDutBase
    {
        public MxgDutDriver(IDirectIO directIO) : base(directIO) { }
    }

    public class PsgDutDriver : EsgCompatibleDutBase
    {
        public PsgDutDriver(IDirectIO directIO) : base(directIO) { }
    }

    public class EsgDutDriver : EsgCompatibleDutBase
    {
        public EsgDutDriver(IDirectIO directIO) : base(directIO) { }
    }
}
