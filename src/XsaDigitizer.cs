/*
 * Drives a signal analyzer as an IQ waveform digitizer and turns its captures into real RF
 * samples. SetupCapture runs the usual order: Preset and Initialize put the instrument in waveform
 * mode and set the center frequency and a sample rate derived from the baseband width. It then
 * sets capture time, input range and external trigger, and calls Init, which starts a sweep and
 * waits for it to finish. AcquireData or RFData then fetch the result. Center frequency, sample
 * rate and capture time are stored as the values read back from the instrument, and RFData and the
 * time-step outputs depend on them. A per-frequency loss table, filled by CurrentAmplitude and
 * read by GetStationLoss, adjusts the range that RangeSet_dBm applies at 1000 MHz and above.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers;

using Agilent.Etms.MeasurementDrivers.Interfaces;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa;

namespace Agilent.Etms.MeasurementDrivers
{
    public class XsaDigitizer : InstrumentBase, IDigitizer
    {
        public XsaDigitizer(IDirectIO directIO)
            : base(directIO)
        {
        }

        //private local variables
        private double msampleRate_MHz;
        /// <summary>
        /// Capture time as read back after MeasurementTimeSet_S. It can differ from
        /// mRequestedTime_Sec, which keeps the value that was asked for.
        /// </summary>
        private double mCaptureDuration_Sec;
        /// <summary>
        /// Center frequency in MHz as read back from the instrument. The loss table is keyed on
        /// this value, so lookups only match frequencies the instrument actually reports.
        /// </summary>
        private double mCenterFrequency_MHz;
        private double mBaseBandBW_MHz;
        /// <summary>
        /// Volts per division last sent by LevelSet_V: one tenth of the max-to-min span.
        /// </summary>
        private double mrangePerDiv;
        /// <summary>
        /// Replaced with an empty list by each Initialize call.
        /// </summary>
        private List<double> mdata;
        private double mRequestedTime_Sec;
        /// <summary>
        /// Range in dBm from the last RangeSet_dBm call, before any loss correction.
        /// CurrentAmplitude sets its reference level 10 dB above this value.
        /// </summary>
        private double mStopAmpdBm = 0;

        /// <summary>
        /// When true, BasebandBandwidthSet_MHz requests a fixed 400 MHz sample rate instead of 2.5
        /// times the bandwidth.
        /// </summary>
        private bool mMaxSampleRate = false;

        //next two are calibration runmode related
        private List<double> mStationLoss = new List<double>();
        /// <summary>
        /// Kept parallel with mStationLoss: RecordLoss always changes both lists at the same
        /// position, so one index refers to the same point in each.
        /// </summary>
        private List<double> mStationLossFrequencies_MHz = new List<double>();

        /// <summary>
        /// Converts a range in dBm into a symmetric voltage window, then chooses preamp and
        /// attenuation from the range. The loss correction is added only at 1000 MHz and above, and
        /// only when the table holds more than the two seed points RecordLoss starts with.
        /// </summary>
        public void RangeSet_dBm(double range_dBm)
        {
            double modifiedRangedBm = range_dBm;
            if (mCenterFrequency_MHz >= 1000 && mStationLossFrequencies_MHz.Count > 2)
            {
                modifiedRangedBm = Math.Round(range_dBm + GetStationLoss(), 2);
            }

            // This works out to 10^(dBm/40) volts: 0 dBm gives 1 V, and 20 dBm gives about 3.16 V.
            double modifiedRange_V = Math.Sqrt(2) * Math.Sqrt(0.5 * Math.Pow(10, (modifiedRangedBm / 20)));

            double preampThreshold = -40;

            mStopAmpdBm = range_dBm; //used to set marker amplitude in cal runmode
            // Sets the display window to plus and minus this voltage. For example, ±1 V gives 0.2
            // V per division.
            LevelSet_V(modifiedRange_V, -1 * modifiedRange_V);

            double attenuator;

            // The preamp test uses the corrected range, but both attenuation formulas use
            // range_dBm. For example, -50 dBm turns the preamp on and gives max(0, 15 - 50 + 40) =
            // 5 dB.
            if (modifiedRangedBm <= preampThreshold)
            {
                attenuator = Math.Max(0, 15 + range_dBm - preampThreshold);
                WriteDevice("POW:GAIN ON");
                WriteDevice("POW:GAIN:BAND FULL");
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "POWER:ATTENUATION {0} DB", attenuator));
            }
            else
            {
                // Without the preamp, 0 dBm gives 20 dB, and any range at or below -20 dBm clamps
                // to 0 dB.
                attenuator = Math.Max(0, 20 + range_dBm);
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "POWER:ATTENUATION {0} DB", attenuator));
                WriteDevice("POW:GAIN OFF");
            }

            // When Att is changed w/ imm mode, the power level changes in the half second range.
            Thread.Sleep(250);
            double readVal;
            // Reads the attenuation back after the settle delay. A mismatch is only logged, and
            // the method carries on.
            QueryDevice("POWER:ATTENUATION?", out readVal);
            if (attenuator.CompareTo(readVal) != 0)
                mCommonLib.LogInfo(LogVerbosityEnum.Basic, String.Format("Failed to Set PXA Attenuator to {0} dB", attenuator));
        }

        /// <summary>
        /// The order matters. RangeSet_dBm reads the center frequency stored by Initialize to
        /// decide on loss correction. Init starts the sweep only after the trigger is set up, and
        /// it blocks until the sweep completes.
        /// </summary>
        public void SetupCapture(double centerFrequency_MHz, double baseBandBW_MHz, double captureDuration_S, double stopAmp_dBm, double level, bool posSlope, double delay_us)
        {
            Preset();
            Initialize(centerFrequency_MHz, baseBandBW_MHz);
            mBaseBandBW_MHz = baseBandBW_MHz;
            MeasurementTimeSet_S(captureDuration_S);
            RangeSet_dBm(stopAmp_dBm);
            TriggerSetup("External", level, posSlope, delay_us);
            Init();

            Thread.Sleep(250);
        }

        public void SetupAveragesCapture(double centerFrequency_MHz, double baseBandBW_MHz, double captureDuration_S, double stopAmp_dBm, int averages, double level, bool posSlope, double delay_us)
        {
            SetupCapture(centerFrequency_MHz, baseBandBW_MHz, captureDuration_S, stopAmp_dBm, level, posSlope, delay_us);
        }

        /// <summary>
        /// Reruns Initialize with the stored frequency and bandwidth so the new sample-rate choice
        /// takes effect at once. This also reapplies waveform mode and clears mdata.
        /// </summary>
        public void SetMaxSampleRate(bool maxSampleRate)
        {
            mMaxSampleRate = maxSampleRate;
            Initialize(mCenterFrequency_MHz, mBaseBandBW_MHz);
        }

        public override void Reset()
        {
            WriteDevice("*RST");
        }

        /// <summary>
        /// Only "Auto" and "Max" are accepted; any other string throws before anything is written.
        /// </summary>
        public void FftBandwidthSet(string fftBandwidth)
        {
            switch (fftBandwidth)
            {
                case "Auto":
                    WriteDevice("IFP:AUTO ON");
                    break;
                case "Max":
                    WriteDevice("IFP B140M");
                    break;
                default:
                    throw new Exception(fftBandwidth + " is not a supported bandwidth");
            }
        }

        public void FrequencySet_MHz(double frequency_MHz)
        {
            // CW
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:CENT {0} MHz", frequency_MHz));
            QueryDevice("FREQ:CENT?", out mCenterFrequency_MHz); // NEEDED round trip for AUTOLOSS (3 digits image cancellation)
            // The reply is in Hz, so scaling by 1e-6 stores MHz; for example, 1.5e9 becomes 1500.
            mCenterFrequency_MHz *= 1e-6;
        }

        public void InstrumentPreset()
        {
            Preset();
            WriteDevice("SYST:PRES:TYPE FACTORY");
            MiscUtils.sleep(5000);
            OperationComplete();
        }

        public void MeasurementTimeSet_S(double time_S)
        {            
            mRequestedTime_Sec = time_S;
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "WAV:SWE:TIME {0}", time_S));
            QueryDevice("WAV:SWE:TIME?", out mCaptureDuration_Sec);
        }

        /// <summary>
        /// Puts the instrument in IQ waveform mode with single sweeps, then sets frequency and
        /// bandwidth. The bandwidth call also chooses and reads back the sample rate that RFData
        /// relies on.
        /// </summary>
        public void Initialize(double CenterFrequency_MHz, double basebandBW_MHz)
        {
            WriteDevice("CONF:WAV");
            WriteDevice("CONF:WAV:NDEF");
            WriteDevice("DISP:WAV:VIEW IQ");

            WriteDevice("INIT:CONT OFF");
            WriteDevice("WAV:IF:GAIN HIGH");

            WriteDevice(":STATus:OPERation:ENABle 4096");
            OperationComplete();

            FrequencySet_MHz(CenterFrequency_MHz);

            BasebandBandwidthSet_MHz(basebandBW_MHz);

            mdata = new List<double>();
        }

        /// <summary>
        /// Turns the fetched baseband IQ capture into real RF samples at the center frequency. It
        /// resamples by fB, rotates each sample up by f cycles per sample, and returns the in-phase
        /// part with its time step. It uses the stored center frequency, bandwidth and sample rate,
        /// so Initialize must have run first.
        /// </summary>
        public void RFData(out List<double> data, out double dt)
        {
            List<double> ivalues = new List<double>();
            List<double> qvalues = new List<double>();

            AcquireData(out ivalues, out qvalues);

            // Resampling factor. With a 100 MHz center, 40 MHz bandwidth and 100 MHz rate, fB =
            // 2.5 * 140 / 100 = 3.5.
            double fB = 2.5 * (mCenterFrequency_MHz + mBaseBandBW_MHz) / msampleRate_MHz;

            long numberOfSamples = ivalues.Count();
            // Rounds the output length down to whole samples and recomputes fB as the exact ratio.
            // For example, 333 samples at 3.5 give 1165, and fB becomes about 3.4985.
            long numberOfValidSamples = (int)Math.Floor(numberOfSamples * fB);
            fB = (double)numberOfValidSamples / numberOfSamples;

            // Center frequency in cycles per resampled sample: 100 / (3.5 * 100) ≈ 0.286.
            double f = mCenterFrequency_MHz / (fB * msampleRate_MHz);

            ivalues = DspMath.Resample2(1, fB, ivalues);
            qvalues = DspMath.Resample2(1, fB, qvalues);

            // CBUI:141823
            ivalues = ivalues.GetRange((int)fB + 1, (ivalues.Count) - ((int)fB + 1));
            // Both lists drop their first (int)fB + 1 samples, which is 4 when fB is 3.5; the
            // count argument keeps everything after that.
            qvalues = qvalues.GetRange((int)fB + 1, (qvalues.Count) - ((int)fB + 1));

            // The loop below runs over this list's count and uses the same index into ivalues and
            // qvalues.
            List<double> amplitudeSamples = DspMath.Amplitude(qvalues, ivalues, false);

            double phase = 0;
            for (int i = 0; i < amplitudeSamples.Count(); ++i)
            {
                // Keeps each sample's magnitude and phase but advances the phase by 2πf per
                // sample, which moves the baseband signal up to the center frequency. The lists
                // are overwritten in place.
                phase = Math.Atan2(qvalues[i], ivalues[i]);
                ivalues[i] = amplitudeSamples[i] * Math.Cos(phase + 2 * Math.PI * f * i);
                qvalues[i] = amplitudeSamples[i] * Math.Sin(phase + 2 * Math.PI * f * i);
            }

            // Sample interval in seconds of the resampled data; e.g. 100 MHz resampled by 3.5
            // gives about 2.86 ns.
            dt = 1 / (msampleRate_MHz * fB * 1e6);

            // Hands back the RF samples computed above.
            data = ivalues;
        }

        /// <summary>
        /// Leaves the instrument in IQ waveform mode with single sweeps, the same state Initialize
        /// sets, then waits for operation complete.
        /// </summary>
        public void Preset()
        {
            WriteDevice("INST:SEL BASIC");
            WriteDevice(":SYSTem:PRESet");
            WriteDevice("CAL:AUTO OFF");
            WriteDevice("SERV:PROD:CAL:SNAP ON");
            WriteDevice("SERV:PROD:CAL:SNAP OFF");
            WriteDevice("CONF:WAV");
            WriteDevice("CONF:WAV:NDEF");
            WriteDevice("DISP:WAV:VIEW IQ");
            WriteDevice("INIT:CONT OFF");
            WriteDevice("WAV:IF:GAIN HIGH");
            OperationComplete();   
        }

        public void BasebandBandwidthSet_MHz(double basebandBandwidth_MHz)
        {
            mBaseBandBW_MHz = basebandBandwidth_MHz;

            if (!mMaxSampleRate)
            {
                // Samples at 2.5 times the bandwidth; for example, 40 MHz gives 100 MHz. The
                // actual rate is read back in SamplingRateSet_MHz.
                SamplingRateSet_MHz(2.5 * basebandBandwidth_MHz); 
            } 
            else 
            {
                SamplingRateSet_MHz(400); 
            }
        }

        private void SamplingRateSet_MHz(double sampleRate_MHz)
        {
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "WAV:SRAT {0} MHz", sampleRate_MHz));
            QueryDevice("WAV:SRAT?", out msampleRate_MHz); //remeasure the sample rate
            // Converts Hz to MHz, as FrequencySet_MHz does.
            msampleRate_MHz *= 1e-6;
        }

        /// <summary>
        /// Selects the trigger source, then applies slope and delay using the same source name in
        /// each command. A null argument skips its command. With no delay given, delay is switched
        /// off for every type except FreeRun. An unknown type throws before anything is sent.
        /// </summary>
        public void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us)
        {
            string trigSourceName = "";
            switch (triggerType)
            {
                case "FreeRun":
                    trigSourceName = "IMM";
                    WriteDevice("TRIG:SOUR " + trigSourceName);
                    break;

                case "Line":
                    trigSourceName = "LINE";
                    WriteDevice("TRIG:SOUR " + trigSourceName);
                    break;

                case "Video":
                    trigSourceName = "VID";
                    WriteDevice("TRIG:SOUR " + trigSourceName);
                    if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", trigSourceName, level));
                    break;

                case "External":
                    trigSourceName = "EXT1";
                    // External is selected with the waveform-specific source command, unlike the
                    // TRIG:SOUR command used by the other types.
                    WriteDevice("TRIG:WAV:SOUR " + trigSourceName);
                    if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", trigSourceName, level));


                    //suggested external trigger setting
                    WriteDevice("TRIG:ATR 5 S"); //5 sec timeout
                    break;

                case "RFBurst":
                    trigSourceName = "RFB";
                    WriteDevice("TRIG:SOUR " + trigSourceName);
                    // The RF burst level type is set to absolute before any level value is sent.
                    WriteDevice(string.Format("TRIG:{0}:LEV:TYPE ABS", trigSourceName));
                    if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV:ABS {1}", trigSourceName, level));
                    break;

                default:
                    throw new Exception("Unknown burst type specified for XsaSpectrumAnalyzer");
            }

            if (positiveSlope != null)
            {
                if (positiveSlope == true) WriteDevice(string.Format("TRIG:{0}:SLOP POS", trigSourceName));
                else WriteDevice(string.Format("TRIG:{0}:SLOP NEG", trigSourceName));
            }

            if (delay_us != null)
            {
                WriteDevice(string.Format("TRIG:{0}:DEL:STAT 1", trigSourceName));
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:DEL {1} us", trigSourceName, delay_us));
            }
            else if (triggerType != "FreeRun")
            {
                WriteDevice(string.Format("TRIG:{0}:DEL:STAT 0", trigSourceName));
            }
        }

        public void AcquireData(out double timeInc_S, out List<double> iData, out List<double> qData)
        {
            AcquireData(out iData, out qData);
            // Time step is the reciprocal of the stored rate; for example, 100 MHz gives 10 ns.
            timeInc_S = 1 / (msampleRate_MHz * 1e6);
        }



        public void AcquireData(out List<double> iData, out List<double> qData)
        {
            iData = new List<double>();
            qData = new List<double>();
            double perDivision;

            QueryDevice("DISP:WAV:VIEW2:WIND:TRAC:Y:PDIV?", out perDivision);
            double voltsPerCount = Math.Sqrt(50 * .001 * Math.Pow(10, perDivision / 20)) / 2;

            WriteDevice(":FORMat:DATA ASCii");
            string reply = QueryDevice("FETCH:WAV0?");
            string[] strData = reply.Split(',');
            // Stepping by two and stopping at Length - 1 takes whole pairs only. Five values give
            // two pairs and the last value is dropped, and an empty reply gives empty lists.
            for (int i = 0; i < strData.Length - 1; i += 2)
            {
                iData.Add(Convert.ToDouble(strData[i], CultureInfo.InvariantCulture));
                qData.Add(Convert.ToDouble(strData[i + 1], CultureInfo.InvariantCulture));
            }
        }

        public void AutoScaleY()
        {
            WriteDevice("DISP:WAV:VIEW:WIND:TRAC:Y:COUP ON");
        }

        public void AverageSet(int? numAverages)
        {
            if (numAverages == null)
            {
                WriteDevice("WAV:AVER OFF");
            }
            else
            {
                WriteDevice("WAV:AVER ON");
                WriteDevice("WAV:AVER:COUN " + numAverages.Value);
            }
        }

        /// <summary>
        /// Clears status, starts one sweep, then polls the operation status register until the bit
        /// with value 8 is set. There is no time limit, so the method returns only after that bit
        /// appears.
        /// </summary>
        public void Init()
        {
            OperationComplete();
            int sweepComplMask = 0;
            int stat;
            //Use "NORMal" : bytes are delivered from most the most significant byte  to the least significant byte.
            WriteDevice("*CLS");
            WriteDevice(":FORMat:BORDer NORMAL");
            WriteDevice("INIT");
            WriteDevice("STAT:OPER:ENABLE 16");
            do
            {
                this.QueryDevice("STAT:OPER?", out stat);
                sweepComplMask = stat & 8;
                //looks for the sweep complete
            } while (sweepComplMask == 0);
        }

        public void LevelSet_V(double max_V, double min_V)
        {
            // The display spans ten divisions with the reference at the midpoint. For example, 1 V
            // and -1 V give a reference of 0 and 0.2 V per division.
            mrangePerDiv = (max_V - min_V) / 10;

            double ref_V = (max_V + min_V) / 2;
            WriteDevice(":DISP:WAV:VIEW2:WIND:TRAC:Y:RLEV " + ref_V.ToString(CultureInfo.InvariantCulture));
            WriteDevice(":DISP:WAV:VIEW2:WIND:TRAC:Y:PDIV " + mrangePerDiv.ToString(CultureInfo.InvariantCulture));
            WriteDevice(":SENSe:VOLT:IQ:RANGE:UPP 1");
        }

        /// <summary>
        /// Returns true only when the condition register reads 0. The I/O timeout drops to 100 ms
        /// so that a read that times out is caught and retried until timeout_ms has passed. If no
        /// reply arrives in time, it returns false. The previous timeout is restored before
        /// returning.
        /// </summary>
        public bool Triggered(int timeout_ms)
        {
            int stat;
            DateTime startTime = DateTime.Now;
            TimeSpan duration = new TimeSpan();
            bool bOnce = false;
            bool sent = false;

            int timeout0 = this.TimeOut_ms;
            this.TimeOut_ms = 100;

            bool trigged = false;

            while (!bOnce && duration.TotalMilliseconds < timeout_ms)
            {
                try
                {
                    // The query is written only once; after a read timeout only the read is retried.
                    if (!sent)
                    {
                        WriteDevice(":STATus:OPERation:CONDition?");
                        sent = true;
                    }
                    // A non-numeric reply throws and is handled like a timeout, so only the read
                    // is retried.
                    stat = Convert.ToInt32(ReadDevice());
                    if (stat == 0)
                        trigged = true;
                    else
                        trigged = false;

                    bOnce = true;
                }
                catch
                {
                    bOnce = false;
                }

                duration = DateTime.Now - startTime;
            }

            this.TimeOut_ms = timeout0;

            return trigged;
        }

        /// <summary>
        /// Uses the same polling as Triggered. It returns true as soon as any reply to *OPC? is
        /// read within timeout_ms, and false if none arrives; the reply's content is not checked.
        /// </summary>
        public override bool OperationComplete(int timeout_ms)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan duration = new TimeSpan();
            bool bOnce = false;
            bool sent = false;

            int timeout0 = this.TimeOut_ms;
            this.TimeOut_ms = 100;

            while (!bOnce && duration.TotalMilliseconds < timeout_ms)
            {
                try
                {
                    // Written only once; after a read timeout only the read is retried.
                    if (!sent)
                    {
                        //"*OPC?", return a "1"
                        WriteDevice("*OPC?");
                        sent = true;
                    }

                    ReadDevice();
                    bOnce = true;
                }
                catch
                {
                    bOnce = false;
                }

                duration = DateTime.Now - startTime;
            }

            this.TimeOut_ms = timeout0;




            return bOnce;
        }

        /// <summary>
        /// Switches to spectrum mode, sweeps a 1 MHz span at the stored center frequency and reads
        /// the peak marker in dBm. It leaves the instrument in spectrum mode with continuous sweep,
        /// and records the reading in the loss table for the current frequency.
        /// </summary>
        public double CurrentAmplitude()
        {
            double dut_PowerLevel = 1000;

            WriteDevice("INST:SEL SA"); OperationComplete();  
            FrequencySet_MHz(mCenterFrequency_MHz); OperationComplete();
            WriteDevice("BWID:AUTO ON");
            WriteDevice("FREQ:SPAN 1MHz");
            // Sets the reference level 10 dB above the last range; for example, 10 dBm after
            // RangeSet_dBm(0).
            WriteDevice("DISP:WIND:TRAC:Y:RLEV " + (mStopAmpdBm + 10).ToString(CultureInfo.InvariantCulture) + " dBm");
            WriteDevice("INIT:CONT OFF");
            WriteDevice("INIT:IMM"); OperationComplete();
            WriteDevice("CALC:MARK1:MAX");
            QueryDevice("CALC:MARK1:Y?", out dut_PowerLevel); OperationComplete();

            DateTime startTime = DateTime.Now;
            TimeSpan duration = new TimeSpan();
            bool bOnce = false;

            // Retries the sweep and marker read until operation complete succeeds within 250 ms
            // and the reading's magnitude is under 173. After 5 seconds it gives up with an
            // exception.
            while (!bOnce && duration.TotalMilliseconds < 5000)
            {
                if (OperationComplete(250) && (Math.Abs(dut_PowerLevel) < 173)) { bOnce = true; }
                else 
                { 
                    WriteDevice("INIT:IMM");
                    WriteDevice("CALC:MARK1:MAX");
                    QueryDevice("CALC:MARK1:Y?", out dut_PowerLevel);
                }

                duration = DateTime.Now - startTime;
            }
            if (!bOnce) {  throw new Exception("Marker Failure after 5 seconds of Attempts"); }

            // Reads the marker once more; this final value is the one recorded and returned.
            QueryDevice("CALC:MARK1:Y?", out dut_PowerLevel);

            WriteDevice("INIT:CONT ON");

            RecordLoss(dut_PowerLevel);
            return dut_PowerLevel;
        }

        public void CleanUp()
        {
            WriteDevice("*RST");
        }

        /// <summary>
        /// On first use, seeds the table with -3 at 0 and 50000 MHz so GetStationLoss has two end
        /// points. A reading at a frequency already in the table replaces that value. Otherwise the
        /// point goes in after the index MiscUtils.findIndexLowerBound returns, or at the end when
        /// that index is the last one.
        /// </summary>
        private void RecordLoss(double loss)
        {
            if (mStationLoss.Count == 0)
            {
                mStationLossFrequencies_MHz.Add(0);
                mStationLossFrequencies_MHz.Add(50000);
                mStationLoss.Add(-3);
                mStationLoss.Add(-3);
            }

            if (mStationLossFrequencies_MHz.Contains(mCenterFrequency_MHz))
            {
                mStationLoss[mStationLossFrequencies_MHz.IndexOf(mCenterFrequency_MHz)] = loss;
            }
            else
            {
                int index = MiscUtils.findIndexLowerBound(mStationLossFrequencies_MHz, mCenterFrequency_MHz);
                if (index + 1 < mStationLossFrequencies_MHz.Count)
                {
                    mStationLossFrequencies_MHz.Insert(index + 1, mCenterFrequency_MHz);
                    mStationLoss.Insert(index + 1, loss);
                }
                else
                {
                    mStationLossFrequencies_MHz.Add(mCenterFrequency_MHz);
                    mStationLoss.Add(loss);
                }
            }
        }

        /// <summary>
        /// Interpolates between the entry at the lower-bound index and the next one. It returns 0
        /// when that index is negative or is the last entry.
        /// </summary>
        private double GetStationLoss()
        {
            double setLossTo = 0;
            int near = MiscUtils.findIndexLowerBound(mStationLossFrequencies_MHz, mCenterFrequency_MHz);

            if (near >= 0 && mStationLossFrequencies_MHz.Count > near + 1)
            {
                setLossTo = MiscUtils.linearInterpolate(mCenterFrequency_MHz,
                                                        mStationLossFrequencies_MHz[near],
                                                        mStationLoss[near],
                                                        mStationLossFrequencies_MHz[near + 1],
                                                        mStationLoss[near + 1]);
            }
            return setLossTo;
        }

        /// <summary>
        /// Acts only when start and stop are equal. It sets the DUT and the analyzer to that
        /// frequency, sets a 0 dBm range and records one loss point through CurrentAmplitude, with
        /// one-second pauses before and after the reading.
        /// </summary>
        public void CalibrateRangeOverFreq(double startFreq_MHz, double stopFreq_MHz, DelSetDUT SetDUT)
        {
            if (startFreq_MHz == stopFreq_MHz)
            {
                SetDUT(stopFreq_MHz, 0);
                mCenterFrequency_MHz = stopFreq_MHz;
                FrequencySet_MHz(mCenterFrequency_MHz);
                // A 0 dBm range makes CurrentAmplitude use a 10 dBm reference level.
                RangeSet_dBm(0);
                Thread.Sleep(1000);
                CurrentAmplitude();
                Thread.Sleep(1000);
            }
        }
    }
}
