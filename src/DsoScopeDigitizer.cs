/*
 * Drives an oscilloscope over SCPI as an IDigitizer: it sets sample rate, timebase, vertical range
 * and trigger, reads 16-bit waveform blocks, scales them to volts, and can turn a capture into I/Q
 * data through DspMath. SetupCapture and SetupAveragesCapture run the full sequence of trigger,
 * Initialize, capture time, range and digitize, and AcquireData or RFData then reads the result.
 * Center frequency, baseband bandwidth and the sample rate read back from the scope are shared
 * fields that later range, time and resampling calculations depend on. CurrentAmplitude measures
 * RMS power and records a per-frequency station loss, which RangeSet_dBm later adds when it picks
 * a vertical range.
 */
using System.Collections.Generic;
using System.Threading;
using System;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers;
using Agilent.Apa;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// Stores the scope's settings in fields so that later calls can derive sample rate, range and
    /// timing from them without querying the instrument again.
    /// </summary>
    public class DsoScopeDigitizer :
        InstrumentBase,
        IDigitizer
    {
        /// <summary>
        /// Default capture settings used until InitializeVariables or a setter replaces them;
        /// mSampleRate_MHz is overwritten with the rate the scope reports in SetActualSamplingRate.
        /// </summary>
        private double
            mTime_S = 2e-6,
            mDelay_S = 0,
            mBaseBandBW_MHz = 250,
            mFrequencySet_MHz = 1e3,
            mSampleRate_MHz = 1e3,
            mStopAmp_dBm = 0;

        private List<double> mdata = null;

        /// <summary>
        /// Channel used for display, waveform source, vertical range and RMS measurement commands.
        /// </summary>
        string MeasurementChannel = "CHANNEL4";

        public DsoScopeDigitizer(IDirectIO directIO) : base(directIO) { }

        /// <summary>
        /// When true, SetActualSamplingRate asks for a fixed 80000 MHz instead of a rate derived
        /// from frequency and bandwidth.
        /// </summary>
        bool mMaxSampleRate = false;

        #region Digitizer Functions Used to Set Up the Measurement
        public void SetMaxSampleRate(bool maxSampleRate)
        {
            // Initialize is rerun with the stored frequency and bandwidth so the new flag takes
            // effect on the scope's sample rate right away.
            mMaxSampleRate = maxSampleRate;
            Initialize(mFrequencySet_MHz, mBaseBandBW_MHz);
        }
        private void CheckExternalReference()
        {
            // The reference is switched on first and then read back; any reply other than 1 stops
            // setup with an exception.
            int value = 0;
            // Simple command to query MUT for EXT Reference 
            WriteDevice("TIMebase:REFClock ON");
            OperationComplete();
            QueryDevice("TIMebase:REFClock?", out value);
            if (value != 1)
            {
                throw new Exception("External Scope reference failed");
            }
        }
        #endregion

        #region IDigitizer Members 
        /// <summary>
        /// Wipe priors settings 
        /// </summary>
        public void Preset()
        {
            // Reset is overridden below, so this resets the instrument and then reapplies the
            // default channel, format and sample-rate setup.
            Reset();
        }
        /// <summary>
        /// Initialize the instrument
        /// </summary>
        /// <param name="CenterFrequency_MHz">Center frequency in MHz.</param>
        /// <param name="BaseBandBW_MHz">Baseband bandwidth in MHz.</param>
        public void Initialize(double CenterFrequency_MHz, double BaseBandBW_MHz)
        {

            // Sets up the channel and acquisition first; the external reference check runs last
            // and throws if the scope does not report the reference as on.
            InitializeVariables(CenterFrequency_MHz, BaseBandBW_MHz);
            CheckExternalReference();
        }
        public void RFData(out List<double> data, out double dt)
        {
            int numPoints;

            AcquireCommon(out numPoints, out data);
            // Sample spacing follows from the rate the scope reported; at 1000 MHz dt is 1e-9 s.
            dt = 1.0 / (mSampleRate_MHz * 1e6);
        }

        private void InitializeVariables()
        {
            // Defaults used after Reset: 1000 MHz center and 100 MHz bandwidth, which differ from
            // the field initializer's 250 MHz bandwidth.
            InitializeVariables(1000.0, 100);
        }

        private void InitializeVariables(double CenterFrequency_MHz, double BaseBandBW_MHz)
        {
            // Bandwidth must be stored before FrequencySet_MHz runs, because that call computes
            // the sample rate from both fields.
            mBaseBandBW_MHz = BaseBandBW_MHz;
            mFrequencySet_MHz = CenterFrequency_MHz;
            // mTime_S is reset here but not sent to the scope; the timebase range only changes
            // when ResetTimeRange runs.
            mTime_S = 1e-6;
            mDelay_S = 0;

            // Any earlier capture is dropped here.
            mdata = new List<double>();
            WriteDevice(":CHANnel1:DISPlay OFF");
            WriteDevice(string.Format(":{0}:DISPlay ON", MeasurementChannel));

            FrequencySet_MHz(CenterFrequency_MHz);

            WriteDevice(":SYSTEM:HEADER OFF");

            WriteDevice(":ACQuire:MODE RTIMe");
            // WORD format and LSBFirst byte order match the 16-bit little-endian decode in
            // AcquireCommon; changing either breaks that parsing.
            WriteDevice(":WAVeform:FORMat WORD");
            WriteDevice(":ACQuire:INTerpolate OFF");
            WriteDevice(":WAVeform:SOURce " + MeasurementChannel);
            WriteDevice(":WAVeform:STReaming 1");
            WriteDevice(":WAVeform:BYTeorder LSBFirst");
        }

        /// <summary>
        /// Display commands around :DIGitize keep the measurement channel visible; the digitize
        /// starts one acquisition with the settings already applied.
        /// </summary>
        public void Init()
        {
            WriteDevice(string.Format(":{0}:DISPlay ON", MeasurementChannel));
            WriteDevice(":DIGitize");
            WriteDevice(string.Format(":{0}:DISPlay ON", MeasurementChannel));
        }

        public void SetupAveragesCapture(double centerFrequency_MHz,
            double baseBandBW_MHz,
            double captureDuration_S,
            double stopAmp_dBm,
            int averages,
            double level,
            bool posSlope,
            double delay_us)
        {
            // Order matters: Initialize sets the new center frequency and sample rate before
            // MeasurementTimeSet_S and RangeSet_dBm, which read them, so the range uses the
            // station loss for the new frequency.
            WriteDevice(":CHANnel1:DISPlay OFF");
            WriteDevice(":" + MeasurementChannel + ":DISPlay ON");
            // Setup Trigger
            TriggerSetup("CHAN3", level, posSlope, delay_us);
            Initialize(centerFrequency_MHz, baseBandBW_MHz);
            // Proper Time Records are obtained by setting the 
            // measurement time equal to captureDuration_S.
            MeasurementTimeSet_S(captureDuration_S);
            RangeSet_dBm(stopAmp_dBm);

            // Change commands to turn on averaging and set the number of averages on the scope
            WriteDevice(":ACQuire:AVERage ON");
            // The count is appended with default number formatting, e.g. 16 gives
            // ":ACQuire:AVERage:COUNt 16".
            WriteDevice(":ACQuire:AVERage:COUNt " + averages);
            WriteDevice(":ACQuire:COMPlete 100");

            OperationComplete();

            Init();
        }

        /// <summary>
        /// Same sequence as SetupAveragesCapture with averaging off and the trigger fixed to
        /// channel 3.
        /// </summary>
        public void SetupCapture(double centerFrequency_MHz, double baseBandBW_MHz, double captureDuration_S, double stopAmp_dBm, double level, bool posSlope, double delay_us)
        {
            WriteDevice(":CHANnel1:DISPlay OFF");
            WriteDevice(":" + MeasurementChannel + ":DISPlay ON");
            TriggerSetup("CHAN3", level, posSlope, delay_us);
            Initialize(centerFrequency_MHz, baseBandBW_MHz);
            MeasurementTimeSet_S(captureDuration_S);
            RangeSet_dBm(stopAmp_dBm);
            WriteDevice(":ACQuire:AVERage OFF");
            OperationComplete();
            Init();
        }

        public void RangeSet_dBm(double range_dBm)
        {
            mStopAmp_dBm = range_dBm;

            // sqrt(0.1 * 10^(dBm/10)) is the sine peak voltage for that power into 50 ohms;
            // station loss is added first so the range follows what the scope receives at this
            // frequency.
            double scopeVolts =
                Math.Sqrt(0.1
                    * Math.Pow(
                            10,
                           (range_dBm + GetStationLoss()) / 10.0
                        ));

            // Add margin above the expected level.
            scopeVolts *= 1.25;

            // Symmetric range around zero, e.g. 0 dBm with no loss gives 0.316 V, times 1.25 is
            // 0.395 V, so LevelSet_V sets a 0.79 V span with 0 offset.
            LevelSet_V(scopeVolts, -1 * scopeVolts);
        }

        public void AcquireData(out List<double> iData, out List<double> qData)
        {
            int numPoints;
            List<double> rfData;
            AcquireCommon(out numPoints, out rfData);
            // Determine a resampling Factor
            double resampleRatio = mFrequencySet_MHz / mSampleRate_MHz;

            // Determine the I/Q Band Pass Filter Cutoff Frequency
            double filterUpperFreq_MHz = mBaseBandBW_MHz / mSampleRate_MHz;
            // The ratio and both filter limits are fractions of the sample rate; e.g. 1000 MHz
            // center, 250 MHz bandwidth and 3125 MHz sampling give ratio 0.32, upper 0.08, lower
            // 0.016.
            double filterLowerFreq_MHz = filterUpperFreq_MHz / 5;

            // Keep the lower cutoff below the resample ratio.
            if (resampleRatio < filterLowerFreq_MHz)
                filterLowerFreq_MHz = resampleRatio / 4;

            // Samples are passed with their time step so the resampler can mix down by the ratio
            // and filter between the two normalized limits.
            DspMath.IQCalcResample(
                rfData, 
                1.0 / (mSampleRate_MHz * 1e6), 
                resampleRatio, 
                filterUpperFreq_MHz, 
                filterLowerFreq_MHz, 
                out iData, 
                out qData);
        }
        public void AcquireData(out double timeIncrement_S, out List<double> iData, out List<double> qData)
        {
            AcquireData(out iData, out qData);
            // The step comes from bandwidth alone, not from the data: 250 MHz gives 1/(625e6) =
            // 1.6 ns.
            timeIncrement_S = 1.0 / (2.5 * mBaseBandBW_MHz * 1e6);
        }

        private void AcquireCommon(out int numPoints, out List<double> data)
        {
            WriteDevice(":" + MeasurementChannel + ":DISPlay ON");

            double points;
            // Point count, vertical scale and vertical origin are read before the data so each raw
            // sample can be scaled as it is decoded.
            QueryDevice(":ACQuire:POINts?", out points);
            numPoints = Convert.ToInt32(points);
            IOErrorCheck();

            double yFactor;
            QueryDevice(":WAVeform:YINCrement?", out yFactor);
            // Scaling is done in decimal so that raw * increment + origin avoids binary rounding
            // before converting back to double.
            decimal convert_yFactor = Convert.ToDecimal(yFactor);

            double yOrigin;
            QueryDevice(":WAVeform:YORigin?", out yOrigin);
            decimal convert_yOrigin = Convert.ToDecimal(yOrigin);

            double xIncrement;
            QueryDevice(":WAVeform:XINCrement?", out xIncrement);

            double xOrigin;
            QueryDevice(":WAVeform:XORigin?", out xOrigin);

            IOErrorCheck();

            WriteDevice("WAVEFORM:DATA?");
            OperationComplete();

            data = new List<double>();

            WriteDevice("WAVEFORM:DATA?");

            // Read data from the device.
            // The block header is skipped up to and including the first '0',
            // after which the 16-bit samples follow.
            byte[] traceScratch = DirectIO.ReadBytes(2 * numPoints + 2);
            // Search starts at the buffer's start; FindIndex returns -1 when no such byte exists,
            // which makes index 0.
            int index = Array.FindIndex<byte>(traceScratch, b=>b == 48)+1;
            byte[] sample = new byte[2];

            do
            {
                try
                {
                    // Reading past the buffer end throws, and the catch below turns that into the
                    // loop's exit.
                    sample[0] = traceScratch[index];
                    sample[1] = traceScratch[index + 1];
                }
                catch
                {
                    // End of the read buffer reached.
                    break;
                }

                // Two bytes are read as a signed 16-bit value in the machine's byte order, which
                // matches LSBFirst on little-endian hosts.
                int byteVal = BitConverter.ToInt16(sample, 0);

                // Scale the value that was read
                data.Add(Convert.ToDouble(Convert.ToDecimal(byteVal) * convert_yFactor + convert_yOrigin));

                // Loop ends at numPoints-3 samples or at buffer end; e.g. 1000 points reads 2002
                // bytes and returns at most 997 values.
                index += 2;

            } while (data.Count < numPoints-3); 

            // The scaled trace is kept in mdata as well as returned through data.
            mdata = data;

            IOErrorCheck();

        }
        public void FftBandwidthSet(string fftBandwidth)
        { }
        public void FrequencySet_MHz(double frequency_MHz)
        {
            // Every frequency change also recomputes and sends the sample rate.
            mFrequencySet_MHz = frequency_MHz;

            SetActualSamplingRate();
        }
        public void BasebandBandwidthSet_MHz(double frequency_MHz)
        {
            // A bandwidth change also recomputes and sends the sample rate.
            mBaseBandBW_MHz = frequency_MHz;
            SetActualSamplingRate();
        }

        /// <summary>
        /// Set Sample rate and read back the attained sample rate.
        /// </summary>
        private void SetActualSamplingRate()
        {
            // Go at least 20% above specified frequency range
            double maxFreq_MHz = (mFrequencySet_MHz + mBaseBandBW_MHz) * 2.0 * 1.25;

            // Otherwise the request is 2.5 times center plus bandwidth; e.g. 1000 + 250 MHz asks
            // for 3125 MHz, sent as 3125000000 Hz.
            if (mMaxSampleRate)
                maxFreq_MHz = 80000;

            WriteDevice(":ACQuire:SRATe " + maxFreq_MHz * 1.0e006);

            // The scope may pick a different rate, so the reported value in Hz is stored and
            // converted to MHz for all later calculations.
            QueryDevice(":ACQuire:SRATe?", out mSampleRate_MHz);

            mSampleRate_MHz /= 1e6;
        }

        public void InstrumentPreset()
        {
            Preset();
            WriteDevice(":SYSTem:HEADer OFF");
        }
        #endregion

        /// <summary>
        /// Resets the instrument and reinitializes the settings.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The identity reply is read and discarded so the query does not stay unread before
            // InitializeVariables sends more commands.
            WriteDevice("*IDN?");
            ReadDevice();
            InitializeVariables();
        }
        #region Digitizer time specifics Functions (MeasTime and TimeAxis)
        public void MeasurementTimeSet_S(double time_S)
        {
            // Zero means "derive from sample rate": 1.0496e9 divided by the rate in Hz, e.g. 3125
            // MHz gives about 0.336 s.
            if (time_S != 0)
            {
                mTime_S = time_S;
            }
            else
            {
                mTime_S = 1.0496e9 / (mSampleRate_MHz * 1e6);
            }

            ResetTimeRange();
        }

        private void ResetTimeRange()
        {
            WriteDevice(":TIMEBASE:RANGE " + mTime_S);
        } 
        #endregion

        #region Trigger, Level and Average Functions
        /// <summary>
        /// Set the Trigger.
        /// </summary>
        /// <param name="triggerType">User driver specific trigger type.</param>
        /// <param name="level">Could state edge voltage.</param>
        /// <param name="positiveSlope">Specifics LH or HL shift.</param>
        /// <param name="delay_us">Position value.</param>
        /// <param name="captureDuration_S">Capture duration.</param>
        public void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us, double? captureDuration_S)
        {
            // The capture time is applied after the trigger, and only when a value is given.
            TriggerSetup(triggerType, level, positiveSlope, delay_us);
            if(captureDuration_S!=null)
            {
                MeasurementTimeSet_S(captureDuration_S.Value);
            }
        }
        /// <summary>
        /// Set the Trigger.
        /// </summary>
        /// <param name="triggerType">User driver specific trigger type.</param>
        /// <param name="level">Could state edge voltage.</param>
        /// <param name="positiveSlope">Specifics LH or HL shift.</param>
        /// <param name="delay_us">Position value.</param>
        public void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us)
        {
            // Null level, slope or delay leaves that setting as it is on the scope.
            WriteDevice("TRIG:SWE TRIG");      // make sure trigger mode is "TRIG".

            if (positiveSlope != null)
            {
                if (positiveSlope.Value)
                    WriteDevice("TRIG:EDGE:SLOP POS");
                else
                    WriteDevice("TRIG:EDGE:SLOP NEG");
            }

            if (delay_us != null)
            {
                mDelay_S = delay_us.Value;

                // The delay arrives in microseconds and is sent in seconds, e.g. 5 us becomes
                // 5E-06, with the reference at the left edge.
                WriteDevice(string.Format(":TIMEBASE:POSITION {0}", delay_us * 1.0e-6));

                WriteDevice(":TIMEBASE:REFERENCE LEFT");
            }

            
            WriteDevice("OPEE 1");

            // Commands before this switch are already sent when an unknown type throws.
            switch (triggerType)
            {
                case "External":
                    WriteDevice("TRIG:EDGE:SOUR AUX");
                    if (level != null)
                        WriteDevice(String.Format("TRIG:LEV AUX,{0}", level.Value));
                    WriteDevice("TRIG:SWE SINGLE");
                    break;
                case "FreeRun":
                    WriteDevice("TRIGGER:MODE EDGE");
                    WriteDevice("TRIG:EDGE:SOUR CHAN4");
                    WriteDevice("TRIG:SWE AUTO");
                    WriteDevice("RUN");
                    break;
                case "Line":
                    WriteDevice("TRIG:EDGE:SOUR LINE");
                    WriteDevice("TRIG:SWE SINGLE");
                    break;
                case "CHAN1":
                case "CHAN2":
                case "CHAN3":
                case "CHAN4":
                    WriteDevice(":TRIGger:MODE TRAN");
                    WriteDevice(":TRIG:TRAN:SOUR " + triggerType);
                    WriteDevice(":TRIGger:TRANsition:TIME " + 30.0e-9);
                    WriteDevice(":TRIGger:TRANsition:DIRection LTH");
                    WriteDevice(":TRIGger:TRANsition:TYPE RISEtime");
                    if (level != null)
                    {
                        // Transition trigger thresholds: high at the given level and low at half
                        // of it, e.g. level 0.4 sets 0.4 and 0.2.
                        WriteDevice(String.Format("TRIG:HTHR {0},{1}", triggerType, level.Value));
                        WriteDevice(String.Format("TRIG:LTHR {0},{1}", triggerType, level.Value / 2.0));
                    }
                    // Only CHAN1 is put into single sweep; CHAN2 to CHAN4 keep the sweep mode
                    // already set.
                    if (triggerType == "CHAN1")
                        WriteDevice("TRIG:SWE SINGLE");
                    break;
                default:
                    throw new Exception("Unknown trigger type specified for DsoScopeDigitizer");
            }
        }
        public void AutoScaleY()
        {
            WriteDevice("AUTOSCALE:VERTical " + MeasurementChannel);
            OperationComplete();
        }

        public void LevelSet_V(double max_V, double min_V)
        {
            double wideRange = max_V - min_V;
            // Range is the full span and offset the midpoint, e.g. max 1 V and min -0.2 V give 1.2
            // V range at 0.4 V offset.
            double offset = (max_V + min_V) / 2;
            WriteDevice(String.Format(":{0}:RANGE {1}", MeasurementChannel, wideRange));
            WriteDevice(String.Format(":{0}:OFFS {1}", MeasurementChannel, offset));
        }
        public void AverageSet(int? numAverages)
        {
            // Null turns averaging off; any value turns it on with that count.
            if (numAverages  == null)
            {
                WriteDevice("ACQ:AVER 0");
            }
            else
            {
                WriteDevice("ACQ:AVER 1");
                WriteDevice("ACQ:AVER:COUNT " + numAverages.Value);
            }
        } 
        public bool Triggered(int timeout_ms)
        {
            int triggered=0;
            DateTime start = DateTime.Now;
            TimeSpan t = new TimeSpan();
            bool queried = false;
            bool sent = false;
            // The driver timeout is shortened to 100 ms so each read attempt fails fast and the
            // loop can poll until timeout_ms, then it is restored.
            int nativeTimeout = TimeOut_ms; 
            TimeOut_ms = 100;
            bool result = false;
            while(!queried&&t.TotalMilliseconds<timeout_ms)
            {
                try
                {
                    // :TER? is written only once; after a read timeout only the read is retried.
                    if (!sent)
                    {
                        WriteDevice(":TER?");
                        sent = true;
                    }
                    triggered = Convert.ToInt32(ReadDevice());
                    // Only the lowest bit of the reply is checked; odd means triggered, and false
                    // is returned if no reply arrives in time.
                    if (triggered % 2 == 1)
                    {
                        result = true;
                    }
                    else result = false;
                    queried = true;
                }
                catch
                {
                    queried = false;
                }
                t = DateTime.Now - start;
            }
            TimeOut_ms = nativeTimeout; 
            return result;
        }
       
        public override bool OperationComplete(int timeout_ms)
        {
            DateTime start = DateTime.Now;
            TimeSpan t = new TimeSpan();
            bool queried = false;
            bool sent = false;
            // Short per-read timeout lets the loop keep waiting until timeout_ms; the original
            // timeout is restored before returning.
            int nativeTimeout = TimeOut_ms; 
            TimeOut_ms = 100;
            while(!queried&&t.TotalMilliseconds<timeout_ms)
            {
                try
                {
                    // *OPC? is written only once; after a read timeout only the read is retried.
                    if(!sent)
                    {
                        WriteDevice("*OPC?");
                        sent = true;
                    }
                    ReadDevice();
                    queried = true;
                }
                catch
                {
                    queried = false;
                }
                t = DateTime.Now - start;
            }
            TimeOut_ms = nativeTimeout; 
            // True only when a reply to *OPC? was read within timeout_ms.
            return queried;
        }

        #endregion

        /// <summary>
        /// Returns the power in dBm.
        /// </summary>
        /// <returns></returns>
        public double CurrentAmplitude()
        {
            double power_dBm = 0.0;
            double tmpStopAmp_dBm = mStopAmp_dBm;
            // Starts 6 dB below the last requested range so the first reading is taken on a
            // tighter scale.
            double cAmp = mStopAmp_dBm - 6.0;
            double resultLevel = 0.0;

            // Captures 100 carrier periods, e.g. 1000 MHz gives 100 ns.
            this.mTime_S =  100.0 / (this.mFrequencySet_MHz * 1.0e+6); 
            
            this.TriggerSetup("FreeRun", 0.0, true, 0.0);

            double voltsPerDiv = Math.Sqrt(0.1*Math.Pow(10,cAmp/10.0));
            // Each side gets the computed volts times 1.41 and 1.25 of margin, so the displayed
            // range is symmetric around zero.
            this.LevelSet_V(voltsPerDiv* 1.41*1.25, -1 * voltsPerDiv * 1.41 * 1.25);
            this.MeasurementTimeSet_S(mTime_S);

            WriteDevice("MEASure:VRMS DISPlay,AC,"+MeasurementChannel);
            WriteDevice("MEASure:STATistics CURRENT");
                QueryDevice("MEASure:RESults?", out resultLevel);
                OperationComplete();
            WriteDevice("STOP");
            // Converts RMS volts into 50 ohms to dBm: 0.2236 V gives 1000 * 0.05 / 50 = 1 mW,
            // which is 0 dBm.
            power_dBm = 10 * Math.Log10(1000 * Math.Pow(resultLevel, 2) / 50);
            
            WriteDevice("RUN");
            // Widens the range by 0.5 dB per step while the reading exceeds the current RMS scale
            // or is above 5 V, which is treated as overrange. It stops once the scale passes 5 V,
            // since a wider range can hold no more valid readings.
            while((resultLevel > 5||resultLevel>voltsPerDiv) && voltsPerDiv <= 5)
            {
                cAmp += 0.5;
                
                voltsPerDiv = Math.Sqrt(0.1 * Math.Pow(10, cAmp / 10.0));
                this.LevelSet_V(voltsPerDiv * 1.41 * 1.25, -1 * voltsPerDiv * 1.41 * 1.25);
                WriteDevice("MEASure:STATistics CURRENT");
                Thread.Sleep(100);
                OperationComplete();
                QueryDevice("MEASure:RESults?", out resultLevel);
                power_dBm = 10 * Math.Log10(1000 * Math.Pow(resultLevel, 2) / 50);
            }            
            #region Second check the power (to make sure we're in range and the pulse did not fizzle out.)
            // The final reading uses the mean statistic after range stepping, so it is the value
            // kept and used for the loss.
            WriteDevice("MEASure:VRMS DISPlay,AC,"+MeasurementChannel);
            Thread.Sleep(100);
            OperationComplete();
            WriteDevice("MEASure:STATistics MEAN");
                QueryDevice("MEASure:RESults?", out resultLevel);
                OperationComplete();
                WriteDevice("STOP");
            #endregion

            // Readings above 5 V are returned but not recorded as loss.
            if (resultLevel <= 5.0)
            {
                power_dBm = 10 * Math.Log10(1000 * Math.Pow(resultLevel, 2) / 50);

                // Record the station loss at this frequency
                RecordLoss(power_dBm - tmpStopAmp_dBm);
            }

            return power_dBm;
        }
        #region Digitizer Calibration Functions (Station Loss, CalRangeOverFreq)
        /// <summary>
        /// Two parallel lists paired by index; every insert or update must touch both so frequency
        /// i keeps loss i.
        /// </summary>
        List<double> mStationLoss = new List<double>();
        List<double> mStationLossFrequencies_MHz = new List<double>();
        void RecordLoss(double loss)
        {
            if (mStationLoss.Count == 0)
            {
                // The first record seeds 0 and 50000 MHz with zero loss so later lookups have
                // points on both sides to interpolate between.
                mStationLossFrequencies_MHz.Add(0);
                mStationLossFrequencies_MHz.Add(50 * 1000);
                mStationLoss.Add(0);
                mStationLoss.Add(0);
            }
            if (mStationLossFrequencies_MHz.Contains(mFrequencySet_MHz))
            {
                // An exactly matching frequency overwrites its loss instead of adding a duplicate.
                mStationLoss[mStationLossFrequencies_MHz.IndexOf(mFrequencySet_MHz)] = loss;
                return;
            }

            int foundIndex = MiscUtils.findIndexLowerBound(mStationLossFrequencies_MHz, mFrequencySet_MHz);
            if (foundIndex + 1 >= mStationLossFrequencies_MHz.Count)
            {
                mStationLossFrequencies_MHz.Add(mFrequencySet_MHz);
                mStationLoss.Add(loss);
                return;
            }
            // New points go right after the index from findIndexLowerBound in both lists, keeping
            // them aligned.
            mStationLossFrequencies_MHz.Insert(foundIndex + 1, mFrequencySet_MHz);
            mStationLoss.Insert(foundIndex + 1, loss);
        }
        
        double GetStationLoss()
        {
            double loss = 0.0;  // Overarching assumption.
            int foundIndex = MiscUtils.findIndexLowerBound(mStationLossFrequencies_MHz, mFrequencySet_MHz);
            // Zero is used when nothing has been recorded or no point follows the found index;
            // otherwise loss is interpolated between the two neighboring points.
            if (foundIndex >= 0 && mStationLossFrequencies_MHz.Count > foundIndex + 1)
            {
                loss = MiscUtils.linearInterpolate(
                    mFrequencySet_MHz,
                    mStationLossFrequencies_MHz[foundIndex],
                    mStationLoss[foundIndex],
                    mStationLossFrequencies_MHz[foundIndex + 1],
                    mStationLoss[foundIndex + 1]);
            }
            return loss;
        }
        public void CleanUp()
        {
            // Resets the scope, then turns off waveform streaming set by InitializeVariables.
            WriteDevice("*RST");
            WriteDevice(":WAVeform:STReaming 0");
        }

        public void CalibrateRangeOverFreq(double startFreq_MHz, double stopFreq_MHz, DelSetDUT SetDUT)
        {
            if (startFreq_MHz != stopFreq_MHz)
            {
                // Steps span the range in increments of one twentieth of its width, starting at
                // startFreq_MHz.
                int numSteps = 20;
                var steps = ArrayMath.MathOperationScalar(
                         ArrayMath.IncrementFromZero(
                                numSteps,
                                (stopFreq_MHz - startFreq_MHz) / numSteps),
                                startFreq_MHz, '+');
                
                foreach(double fq in steps)
                {
                    // The device under test is set to each frequency first, then the scope's
                    // frequency, sample rate and 0 dBm range, before CurrentAmplitude records that
                    // frequency's loss.
                    SetDUT(fq,0.0);

                    mFrequencySet_MHz = fq;
                    this.FrequencySet_MHz(mFrequencySet_MHz); // This also sets the Sample rate based on internal variables
                    
                    this.RangeSet_dBm(0);
                    
                    OperationComplete();
                    
                    this.CurrentAmplitude();
                    OperationComplete();
                }
            }
            else
            {
                // Equal start and stop calibrate one frequency with the same sequence.
                SetDUT(stopFreq_MHz, 0.0);
                mFrequencySet_MHz = stopFreq_MHz;
                this.FrequencySet_MHz(mFrequencySet_MHz); // This also sets the Sample rate based on internal variables
                this.RangeSet_dBm(0);
                OperationComplete();
                this.CurrentAmplitude();
                OperationComplete();
            }
        }
        #endregion
    }
}
