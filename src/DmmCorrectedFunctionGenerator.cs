using System;
using System.Threading;
using System.Collections.Generic;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

/// <summary>
/// DmmCorrectedFunctionGenerator class that uses a reading from a DMM to correct for internal AWGs.
/// </summary>
namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// Wraps a function generator and adjusts its output until the DMM reading matches the request,
    /// caching the settings it learns per frequency and amplitude.
    /// </summary>
    public class DmmCorrectedFunctionGenerator :
        IFunctionGenerator
    {
        IFunctionGenerator mFunctionGenerator;
        IDigitalMultiMeter mDmm;

        /// <summary>
        /// Constructor for the DmmCorrectedFunctionGenerator class
        /// </summary>
        /// <param name="fg">The function generator this wrapper class will be built around</param>
        /// <param name="dmm">The DMM instrument to be used</param>
        public DmmCorrectedFunctionGenerator(IFunctionGenerator fg, IDigitalMultiMeter dmm)
        {
            mFunctionGenerator = fg;
            mDmm = dmm;
        }
        /// <summary>
        /// Gets the Function Generator driver.
        /// </summary>
        /// <value>The function generator driver.</value>
        public IFunctionGenerator FunctionGenerator
        {
            get { return mFunctionGenerator; }
        }
        /// <summary>
        /// Gets the DMM driver.
        /// </summary>
        /// <value>The DMM driver.</value>
        public IDigitalMultiMeter Dmm
        {
            get { return mDmm; }
        }
        #region IFunctionGenerator Interface
        /// <summary>
        /// Resets the ADG, DMM.
        /// </summary>
        public void Reset()
        {
            FunctionGenerator.Reset();
            Dmm.Preset();
        }
        /// <summary>
        /// Checks to see if the Function Generator operation is complete.
        /// </summary>
        /// <returns>true if it is complete</returns>
        public bool OperationComplete()
        {
            return FunctionGenerator.OperationComplete();
        }
        double mDcOffset_Volts = 0;
        /// <summary>
        /// Gets or sets the DC offset on the Function Generator
        /// </summary>
        /// <value>The DC offset_ volts.</value>
        public double DcOffset_Volts
        {
            get
            {
                return mDcOffset_Volts;
            }
            set
            {
                FunctionGenerator.DcOffset_Volts = value;
                mDcOffset_Volts = value;
            }
        }
        double mWaveformAmplitude_Vpp = 0.1;
        /// <summary>
        /// Gets or sets the waveform amplitude_ V PP.
        /// </summary>
        /// <value>The waveform amplitude_ V PP.</value>
        public double WaveformAmplitude_Vpp
        {
            get
            {
                return mWaveformAmplitude_Vpp;
            }
            set
            {
                FunctionGenerator.WaveformAmplitude_Vpp = value;
                mWaveformAmplitude_Vpp = value;
            }
        }
        /// <summary>
        /// Gets or sets the waveform amplitude_ volts RMS.
        /// </summary>
        /// <value>The waveform amplitude_ volts RMS.</value>
        public double WaveformAmplitude_Vrms
        {
            get
            {
                // Sine conversion: Vrms = Vpp / (2 * sqrt(2)); for example, 1 Vpp gives about
                // 0.354 Vrms.
                return FunctionGenerator.WaveformAmplitude_Vpp / 2 / Math.Sqrt(2);
            }
            set
            {
                FunctionGenerator.WaveformAmplitude_Vpp = value * 2 * Math.Sqrt(2);
            }
        }
        double mWaveformFrequency_kHz;
        /// <summary>
        /// Sets the waveform frequency_kHz
        /// </summary>
        /// <value>The waveform frequency_kHz.</value>
        public double WaveformFrequency_kHz
        {
            protected get
            {
                return mWaveformFrequency_kHz;
            }
            set
            {
                FunctionGenerator.WaveformFrequency_kHz = value;
                // Waits 200 ms after a frequency change so the output settles before it is
                // measured.
                Thread.Sleep(200);
                mWaveformFrequency_kHz = value;
            }
        }
        string mWaveformType = "Sine";
        /// <summary>
        /// Sets the waveform type_String
        /// </summary>
        /// <value>The type of the waveform.</value>
        public string WaveformType
        {
            set
            {
                mWaveformType = value;
                FunctionGenerator.WaveformType = mWaveformType;
                // Only "DC" selects DC voltage on the DMM; every other waveform is measured as AC
                // RMS.
                switch (mWaveformType)
                {
                    case ("DC"):
                        Dmm.DmmMeasureMode = "DCV";
                        break;
                    default:
                        Dmm.DmmMeasureMode = "ACV";
                        break;
                }
            }
        }
        #endregion
        /// <summary>
        /// Corrects the function generator level.
        /// </summary>
        void CorrectFunctionGeneratorLevel()
        {

        }
        MinimizeOffsetIteration mDCIteration = null;
        MinimizeOffsetIteration mACIteration = null;
        /// <summary>
        /// Creates the iteration objects.
        /// </summary>
        void CreateIterationObjects()
        {
            // -999 and the numeric limits are passed straight to the iteration library. The DC
            // setting is bounded to -5..5 V and the AC setting to 0.05..9.
            DelegateMeasObj dmmObject = new DelegateMeasObj(new MeasDelegate(ReadDmm), "DMM Measurement", -999, maxAvg: 10, numDigits: 3);
            DelegateSettingObj dcSetting = new DelegateSettingObj(new SettingDelegate(SetDCVolts), "DC Set", mDcOffset_Volts, -5, 5, 0.0001);
            DelegateSettingObj acSetting = new DelegateSettingObj(new SettingDelegate(SetACVolts), "AC Set", mWaveformAmplitude_Vpp, .05, 9, 0.0001);

            mDCIteration = new MinimizeOffsetIteration("DC Iteration",
                dcSetting,
                dmmObject,
                mDcOffset_Volts,
                -999,
                0,
                .001,
                1.0,
                20);

            // The AC iteration starts from the current Vpp converted to Vrms, because the DMM
            // reports RMS.
            mACIteration = new MinimizeOffsetIteration("AC Iteration",
                acSetting,
                dmmObject,
                mWaveformAmplitude_Vpp/2/Math.Sqrt(2),
                -999,
                0,
                .001,
                1.0,
                20);
        }
        double mLastSetVoltage_V = double.NegativeInfinity;
        /// <summary>
        /// Sets the AC voltage on the FunctionGenerator using a learned correction if one exists
        /// </summary>
        /// <param name="volts">volts to go to</param>
        void SetACVolts(double volts)
        {
            // Learned settings are looked up by the frequency's and voltage's ToString text, so
            // only exactly equal values hit the cache.
            double voltageToSet = GetVoltageToSet(WaveformFrequency_kHz, volts);

            FunctionGenerator.WaveformAmplitude_Vrms = voltageToSet;
            // Records the value actually sent so ReadDmm and the learning step associate the
            // reading with it.
            mLastSetVoltage_V = voltageToSet;
        }
        /// <summary>
        /// Sets the DC volts on the function generator
        /// </summary>
        /// <param name="volts">The volts.</param>
        void SetDCVolts(double volts)
        {
            // Tells the FunctionGeneratorToUse DC Offset directly - not through the delegate.
            double voltageToSet = GetVoltageToSet(0, volts);

            DcOffset_Volts = voltageToSet;
            mLastSetVoltage_V = voltageToSet;
        }

        /// <summary>
        /// Gets the voltage to set.
        /// </summary>
        /// <param name="frequency_kHz">desired frequency kHz</param>
        /// <param name="volts">desired volts</param>
        double GetVoltageToSet(double frequency_kHz, double volts)
        {
            double voltageToSet;
            // Use Look Up Table
            if (LearnedSourceSettings.ContainsKey(frequency_kHz.ToString())
                && LearnedSourceSettings[frequency_kHz.ToString()].ContainsKey(volts.ToString()))
            {
                voltageToSet = LearnedSourceSettings[frequency_kHz.ToString()][volts.ToString()];
            }
            else
            {
                voltageToSet = volts;
            }

            return voltageToSet;
        }
        /// <summary>
        /// Reads the DMM.
        /// </summary>
        double ReadDmm()
        {
            // Inform the active iteration of the last applied setting
            // before taking the reading.
            switch (mWaveformType)
            {
                case ("DC"):
                    // Reports the last applied value to the active iteration before the reading,
                    // keeping each setting paired with its measurement.
                    mDCIteration.SettingValue = this.mLastSetVoltage_V;
                    break;
                default:
                    mACIteration.SettingValue = this.mLastSetVoltage_V;
                    break;
            }
            
            return Dmm.MeasureInput;
        }
        /// <summary>
        /// Caches a Nested Dictionary A[Frequency] of B[RMSVolts Desired] = 
        /// 'Final Settled (Calibrated) Vrms/VPostCorrection'.
        /// </summary>
        public Dictionary<string, Dictionary<string, double>> LearnedSourceSettings
        {
            get
            {
                if (mLearnedSourceSettings == null)
                {
                    mLearnedSourceSettings = new Dictionary<string, Dictionary<string, double>>();
                }
                return mLearnedSourceSettings;
            }
            set
            {
                mLearnedSourceSettings = value;
            }
        }
        Dictionary<string, Dictionary<string, double>> mLearnedSourceSettings;

        /// <summary>
        /// Resolves the voltage.
        /// </summary>
        /// <param name="desiredVoltage_Vrms">desired voltage in Vrms</param>
        /// <param name="tolerance_Vrms">The measurement tolerance in Vrms</param>
        /// <param name="finalVoltage_Vrms">The final voltage in Vrms from the iteration</param>
        /// <returns>true if measured voltage is within the desired tolerance, false otherwise</returns>
        public bool ResolveVoltage(double desiredVoltage_Vrms, double tolerance_Vrms, out double finalVoltage_Vrms)
        {
            int numIterations = 0;
            int exitReason = 0;
            // The iteration objects are created lazily on first use, capturing the offset and
            // amplitude current at that moment.
            if ((null == mDCIteration) || (null == mACIteration))
            {
                CreateIterationObjects();
            }
            switch (mWaveformType)
            {
                case ("DC"):
                        // Applies the requested value first, so a learned setting is used as the
                        // starting point, then measures before iterating.
                        mDCIteration.SettingObj.ApplySetting(desiredVoltage_Vrms);
                        mDCIteration.MakeMeas();
                        mDCIteration.DesiredMeas = desiredVoltage_Vrms;
                        mDCIteration.Tolerance = tolerance_Vrms;
                        mDCIteration.Slope = 1;
                        IterationRoutines.minimizeOffset(mDCIteration, out numIterations, out exitReason);
                        finalVoltage_Vrms = mDCIteration.MeasValue;
                        break;
                default:
                        mACIteration.SettingObj.ApplySetting(desiredVoltage_Vrms);
                        mACIteration.MakeMeas();
                        mACIteration.DesiredMeas = desiredVoltage_Vrms;
                        mACIteration.Tolerance = tolerance_Vrms;
                        mACIteration.Slope = 1;
                        IterationRoutines.minimizeOffset(mACIteration, out numIterations, out exitReason);
                        finalVoltage_Vrms = mACIteration.MeasValue;
                        break;
            }
            // Any nonzero exit reason counts as failure and nothing is learned; finalVoltage_Vrms
            // still holds the last reading.
            if (exitReason != 0)
            {
                return false;
            }
            LearnSettingForThisAmplitude(desiredVoltage_Vrms);
            return true;  
            
        }
        /// <summary>
        /// Learns the setting for this amplitude.
        /// </summary>
        /// <param name="desiredVoltage_Vrms">The desired voltage_ volts RMS.</param>
        void LearnSettingForThisAmplitude(double desiredVoltage_Vrms)
        {
            string frequencyKey;
            if (mWaveformType == "DC")
            {
                // DC entries use key "0", the same key GetVoltageToSet looks up for DC.
                frequencyKey = "0";
            }
            else
            {
                frequencyKey = WaveformFrequency_kHz.ToString();
            }
            Dictionary<string, double> knownAmpsForThisFrequency;
            if (!LearnedSourceSettings.TryGetValue(frequencyKey, out knownAmpsForThisFrequency))
            {
                knownAmpsForThisFrequency = new Dictionary<string, double>();
                LearnedSourceSettings.Add(frequencyKey, knownAmpsForThisFrequency);
            }
            if (knownAmpsForThisFrequency.ContainsKey(desiredVoltage_Vrms.ToString()))
            {
                // The cache maps the desired Vrms to the last value sent to the generator,
                // overwriting any earlier entry.
                knownAmpsForThisFrequency[desiredVoltage_Vrms.ToString()] = mLastSetVoltage_V;
            }
            else
            {
                knownAmpsForThisFrequency.Add(desiredVoltage_Vrms.ToString(), mLastSetVoltage_V);
            }
        }
    }
}
