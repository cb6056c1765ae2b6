using System;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.ComponentModel;


namespace Agilent.Etms.MeasurementDrivers
{
	/// <summary>
	/// Driver for 33XXX function generators
	/// </summary>
	public class FG33XXXFunctionGenerator : InstrumentBase, IFunctionGenerator
	{
		

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="directIO"></param>
        public FG33XXXFunctionGenerator(IDirectIO directIO)
            : base(directIO)
        {
        }

        /// <summary>
        /// Sends "OUTPUT ON" at most once per reset on the listed models, and only when the model
        /// number contains one of those strings; every setter and ResolveVoltage call this before
        /// writing.
        /// </summary>
        private void CheckItTurnOn()
        {

            if ((ModelNumber.Contains("522B") ||
                ModelNumber.Contains("250A") ||
                ModelNumber.Contains("220A") ||
                ModelNumber.Contains("210A")) &&
                !mTurn_On) //Turn On is broken on these models for some reason.  It's needed otherwise things aren't set right
            {
                WriteDevice("OUTPUT ON");
            }

            // Set for every model so the check runs only once until Reset clears it again.
            mTurn_On = true;
        }

        private bool mTurn_On = false;


		/// <summary>
		/// Resets the driver
		/// </summary>
		public override void Reset()
		{

			base.Reset();

            // Sets a nominal 50 mV after the base reset so this model does not report an
            // overvoltage protection trip.
            if (ModelNumber.Contains("120A"))  //This is a 100uVDC source.  Setting it to a nominal 50mVDC prevents it from getting the "Overvoltage Protection tripped" error
            {
                WriteDevice("VOLTage 0.05");
            }

            // Cleared after the model check so the next setter sends the output-on command again
            // on affected models.
            mTurn_On = false;
		}

		/// <summary>
		/// Gets the operation complete bit
		/// </summary>
		/// <returns>True if Operation is complete, otherwise false</returns>
		public override bool OperationComplete()
		{
			return base.OperationComplete();
		}


        double mDcOffset = 0.0;

		/// <summary>
		/// Sets the DcOffset on the FunctionGenerator in Volts
		/// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double DcOffset_Volts
		{
			set
			{
                CheckItTurnOn();
                WriteDevice("VOLTage:OFFSet " + value);
                OperationComplete();
                // The cache is updated only after the write and the operation-complete query.
                mDcOffset = value;
			}
            get
            {
                return mDcOffset;
            }
		}

        double mWaveformAmplitude_Vpp = 0.1;

        /// <summary>
        /// WaveformAmplitude in Volts, Peak to Peak
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double WaveformAmplitude_Vpp
		{
			set
			{
                CheckItTurnOn();
                mWaveformAmplitude_Vpp = value;
                WriteDevice("VOLTage " + value + " VPP");
                OperationComplete();
			}
            get {return mWaveformAmplitude_Vpp;}
		}

        /// <summary>
        /// Waveform Amplitude, in Volts, rms
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double WaveformAmplitude_Vrms
        {
            /// <summary>
            /// Sets the WaveformAmplitude on the FunctionGenerator in Volts
            /// </summary>
            set
            {
                CheckItTurnOn();
                // In DC mode the value goes to the offset and the stored Vpp stays unchanged, so
                // the getter still reports the last AC amplitude.
                if (mWaveFormType == "DC")
                {
                    DcOffset_Volts = value;
                }
                else
                {
                    // Vpp equals Vrms times 2√2, so 1 Vrms becomes about 2.828 Vpp.
                    WaveformAmplitude_Vpp = value * 2 * Math.Sqrt(2);  //Convert provided rms voltage (value), into Vpp
                }
            }
            get
            {
                // Derived from the cached Vpp rather than read from the instrument; the default
                // 0.1 Vpp reads as about 0.0354 Vrms.
                return ((mWaveformAmplitude_Vpp / 2) / Math.Sqrt(2));   //Return Vrms
            }
        }

        string mWaveFormType;

		/// <summary>
		/// Sets the Waveform FunctionType on the FunctionGenerator..
		/// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string WaveformType
		{
			set
			{
                CheckItTurnOn();
                mWaveFormType = value;

                // Any value other than "DC", including null, selects a sine wave; the raw string
                // is still stored and later compared against "DC".
                switch (mWaveFormType)
                {
                    case "DC":
                        WriteDevice("FUNCtion DC");
                        break;
                    default:
                        WriteDevice("FUNCtion SIN");
                        break;
                }

            }
		}

        /// <summary>
        /// Sets the Waveform Frequency on the FunctionGenerator in kHz.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double WaveformFrequency_kHz
        {
            set
            {
                CheckItTurnOn();
                // The instrument takes hertz, so 1.5 kHz is sent as 1500.
                WriteDevice("FREQuency " + (value * 1000));
            }
        }

		/// <summary>
		/// Sets the WaveformAmplitude on the FunctionGenerator
		/// </summary>
		/// <param name="desiredVoltage_V">desired voltage in V</param>
		/// <param name="tolerance_V">acceptable difference from desired in V</param>
		/// <param name="finalVoltage_V">final voltage in V</param>
		/// <returns>Always false; the voltage is set without verification</returns>
		public bool ResolveVoltage(double desiredVoltage_V, double tolerance_V, out double finalVoltage_V)
        {

            CheckItTurnOn();

            if (mWaveFormType == "DC")
            {
                DcOffset_Volts = desiredVoltage_V;
            }
            else
            {
                // The desired value is written as peak to peak, with no rms conversion.
                WaveformAmplitude_Vpp = desiredVoltage_V;
            }

			// The desired value is reported as final without reading back, and the tolerance is
			// not used.
			finalVoltage_V = desiredVoltage_V;

			return false;
		}

	}
}
