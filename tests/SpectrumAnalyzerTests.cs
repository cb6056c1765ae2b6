/*
 * Checks XsaSpectrumAnalyzer, used both as ISpectrumAnalyzer and as IMeasurePower, against an
 * InstrumentStandIn built from a model string and an option list. Tests register replies with
 * Answer, set properties or call methods, then compare the commands in Written or the value
 * Setting reports for a header. Model and options decide the model type, the RF paths allowed, the
 * preamp range and the marker band format. Later regions cover triggers, presets and the
 * power-meter calls built on the same instrument.
 */
using System;
using System.Linq;
using Agilent.Etms.Drivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class SpectrumAnalyzerTests
    {
        private static InstrumentStandIn Analyzer(string model = "N9030A", string options = "503,P03")
        {
            // The model is the second comma-separated field of the identity reply, and Options
            // holds the installed options that the driver checks.
            var analyzer = new InstrumentStandIn("Agilent Technologies," + model + ",MY123,A.14.04") { Options = options };
            // Both band edges read back as 0 unless a test registers other values.
            analyzer.Answer("CALC:MARK:FUNC:BAND:LEFT?", "0");
            analyzer.Answer("CALC:MARK:FUNC:BAND:RIGH?", "0");
            return analyzer;
        }

        private static string[] LastWritten(InstrumentStandIn analyzer, int count)
        {
            // Returns the last count commands, in the order they were sent.
            return analyzer.Written.Skip(analyzer.Written.Count - count).ToArray();
        }

        #region Settings
        [Fact]
        public void CentreFrequencyAndSpanAreWrittenInMHzAndFirstReadInHz()
        {
            var analyzer = Analyzer();
            analyzer.Answer("FREQ:CENT?", "1.5E+09");
            analyzer.Answer("FREQ:SPAN?", "2E+07");
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // The reply of 1.5E+09 Hz is read back as 1500 MHz; the setters below write MHz with
            // the unit named.
            Assert.Equal(1500, sa.Frequency_MHz);
            Assert.Equal(20, sa.FrequencySpan_MHz);
            sa.Frequency_MHz = 2400.5;
            sa.FrequencySpan_MHz = 10;
            Assert.Equal(new[] { "FREQ:CENT 2400.5 MHz", "FREQ:SPAN 10 MHz" }, LastWritten(analyzer, 2));
            // The getter gives the written 2400.5 even though the registered FREQ:CENT? reply is
            // still 1.5E+09.
            Assert.Equal(2400.5, sa.Frequency_MHz);
        }

        [Fact]
        public void BandwidthsSweepTimeAveragesAndAttenuationAreFixedOrAuto()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.ResolutionBandwidth_MHz = 0.1;
            sa.VideoBandwidth_MHz = 0.3;
            sa.SweepTime_s = 0.01;
            sa.NumAverages = 10;
            sa.Attenuation_dB = 6;
            // The bandwidths are compared to 12 decimals rather than exactly.
            Assert.Equal(0.1, sa.ResolutionBandwidth_MHz, 12);
            Assert.Equal(0.3, sa.VideoBandwidth_MHz, 12);
            Assert.Equal(0.01, sa.SweepTime_s);
            Assert.Equal(new[] { "AVERAGE:COUNT 10", "AVERAGE:STATE ON", "POWER:ATTENUATION 6 DB" },
                analyzer.Written.Where(c => c.StartsWith("AVERAGE") || c.StartsWith("POWER:ATT")));

            sa.ResolutionBandwidth_MHz = 0;
            sa.VideoBandwidth_MHz = -1;
            sa.SweepTime_s = 1e-7;
            sa.NumAverages = 1;
            sa.Attenuation_dB = -1;
            // Each out-of-range value selects auto or off: an RBW of 0, a VBW of -1, a sweep of
            // 1e-7 s, a single average and an attenuation of -1.
            Assert.Equal(new[] { "BAND:RES:AUTO ON", "BAND:VID:AUTO ON", "SWEEP:TIME:AUTO ON", "AVERAGE:STATE OFF", "POWER:ATTENUATION:AUTO ON" },
                LastWritten(analyzer, 5));
        }

        [Fact]
        public void YScaleIsWrittenOnlyInLogScale()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.VerticalScaleType = "LOG";
            sa.YScale_dB = 5;
            Assert.Equal("5", analyzer.Setting("DISP:WIND:TRACE:Y:PDIV"));
            sa.VerticalScaleType = "LIN";
            sa.YScale_dB = 2;
            // In LIN mode the PDIV setting keeps its earlier 5, yet the getter still returns the 2
            // just assigned.
            Assert.Equal("5", analyzer.Setting("DISP:WIND:TRACE:Y:PDIV"));
            Assert.Equal(2, sa.YScale_dB);
        }
        #endregion

        #region Model and options
        /// <summary>
        /// The model number decides the type: both E444x models give PSA, N9020A gives MXA, and
        /// N9030B gives PXA like N9030A. N9010A is unsupported.
        /// </summary>
        [Theory]
        [InlineData("E4440A", SpecAnalyzerModelType.PSA)]
        [InlineData("E4447A", SpecAnalyzerModelType.PSA)]
        [InlineData("N9020A", SpecAnalyzerModelType.MXA)]
        [InlineData("N9030B", SpecAnalyzerModelType.PXA)]
        [InlineData("N9010A", SpecAnalyzerModelType.UNSUPPORTED)]
        public void ModelTypeComesFromTheIdentity(string model, SpecAnalyzerModelType type)
        {
            Assert.Equal(type, new XsaSpectrumAnalyzer(Analyzer(model)).ModelType);
        }

        [Fact]
        public void RFPathsAreAcceptedOnlyWhereTheOptionsAllowThem()
        {
            var psa = Analyzer("E4440A", "123,1DS");
            var mxa = Analyzer("N9020A", "MPB,LNP");
            ISpectrumAnalyzer psaDriver = new XsaSpectrumAnalyzer(psa), mxaDriver = new XsaSpectrumAnalyzer(mxa);

            psaDriver.RFPath = XsaRFPath.PreselectorBypass;
            Assert.Equal("MPB", psa.Setting("POW:MW:PATH"));
            // The PSA has 1DS and 123 but no LNP, so LowNoise is refused with this exact message.
            var error = Assert.Throws<Exception>(() => psaDriver.RFPath = XsaRFPath.LowNoise);
            Assert.Equal("LowNoise is an INVALID RFPath", error.Message);
            mxaDriver.RFPath = XsaRFPath.LowNoise;
            Assert.Equal("LNP", mxa.Setting("POW:MW:PATH"));
            mxaDriver.RFPath = SpectrumAnalyzerRFPath.Standard;
            Assert.Equal("STD", mxa.Setting("POW:MW:PATH"));
            // With no options installed, even the preselector bypass is refused.
            Assert.Throws<Exception>(() => new XsaSpectrumAnalyzer(Analyzer("N9020A", "")).RFPath = XsaRFPath.PreselectorBypass);
        }

        /// <summary>
        /// With no preamp option the range comes back empty, with a minimum of 99000 MHz above a
        /// maximum of 0. Installed options give 3000, 26500, 42980 or 50000 MHz at the top.
        /// </summary>
        [Theory]
        [InlineData("E4440A", "1DS", 0.1, 3000)]
        [InlineData("E4440A", "110", 10, 26500)]
        [InlineData("E4440A", "", 99000, 0)]
        [InlineData("E4447A", "110,123", 10, 42980)]
        [InlineData("N9030A", "P26,526", 0.1, 26500)]
        [InlineData("N9030A", "P50,550", 0.1, 50000)]
        [InlineData("N9020A", "508", 99000, 0)]
        public void PreampRangeComesFromThePreampAndFrequencyOptions(string model, string options, double min_MHz, double max_MHz)
        {
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(Analyzer(model, options));

            Assert.Equal(min_MHz, sa.PreampMinFreq_MHz);
            Assert.Equal(max_MHz, sa.PreampMaxFreq_Mhz);
        }

        [Fact]
        public void ReferenceIsLockedUnlessBit1IsSet()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // A status value of 2 sets bit 1 and counts as unlocked; 1 sets only bit 0 and counts
            // as locked.
            analyzer.Answer(":STAT:QUES:FREQ?", "2");
            Assert.False(sa.ReferenceFrequencyLocked);
            analyzer.Answer(":STAT:QUES:FREQ?", "1");
            Assert.True(sa.ReferenceFrequencyLocked);
        }

        [Fact]
        public void SensingTheReferenceTypeIsRefusedOnAPsa()
        {
            var mxa = Analyzer("N9020A");

            new XsaSpectrumAnalyzer(mxa).FrequencyReferenceInType = "SENS";
            Assert.Equal("SENS", mxa.Setting("ROSC:SOUR:TYPE"));
            // Only the PSA model refuses the SENS reference type; the MXA writes it.
            Assert.Throws<Exception>(() => new XsaSpectrumAnalyzer(Analyzer("E4440A")).FrequencyReferenceInType = "SENS");
        }
        #endregion

        #region Markers and traces
        /// <summary>
        /// With zero span and a 0.0001 s sweep, 5 % of the sweep is 5e-6 s and 95 % is 9.5e-5 s.
        /// </summary>
        [Fact]
        public void BandMarkerInZeroSpanCoversFiveToNinetyFivePercentOfTheSweep()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            sa.FrequencySpan_MHz = 0;
            sa.SweepTime_s = 0.0001;

            sa.MarkerFunction = "Band";

            Assert.Equal("BPOW", analyzer.Setting("CALC:MARK:FUNC"));
            Assert.Equal(5e-6, Reply.Number(analyzer.Setting("CALC:MARK:FUNC:BAND:LEFT")), 15);
            Assert.Equal(9.5e-5, Reply.Number(analyzer.Setting("CALC:MARK:FUNC:BAND:RIGH")), 15);
            Assert.Throws<Exception>(() => sa.MarkerFunction = "Peak");
        }

        [Fact]
        public void OnAPsaTheBandIsWrittenInPointNumbers()
        {
            var analyzer = Analyzer("E4440A");
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            sa.SweepNumPoints = 1000;
            sa.FrequencySpan_MHz = 0;
            sa.SweepTime_s = 0.001;

            // In zero span the times become points: 1e-4 s of a 0.001 s sweep over 1000 points is
            // point 100, and 2e-3 s lies past the sweep end, giving the last point, 1000.
            sa.MarkerSetBand(1e-4, 2e-3);
            Assert.Equal(100, Reply.Number(analyzer.Setting("CALC:MARK:X:POS:START")), 9);
            Assert.Equal(1000, Reply.Number(analyzer.Setting("CALC:MARK:X:POS:STOP")), 9);

            sa.Frequency_MHz = 1000;
            sa.FrequencySpan_MHz = 10;
            sa.MarkerSetBand(996e6, 1004e6);
            // With a span of 995 to 1005 MHz over 1000 points, 996 MHz maps to point 100 and 1004
            // MHz to point 900. STOP is written before START.
            Assert.Equal(new[] { "CALC:MARK:X:POS:STOP 900", "CALC:MARK:X:POS:START 100" }, LastWritten(analyzer, 2));
        }

        [Fact]
        public void OnAnXSeriesTheBandEdgesAreWrittenInTheDriversOrder()
        {
            var analyzer = Analyzer();
            // With the current edges read as 2E+09 and 3E+09, the two calls below must write their
            // edges in opposite orders.
            analyzer.Answer("CALC:MARK:FUNC:BAND:LEFT?", "2E+09");
            analyzer.Answer("CALC:MARK:FUNC:BAND:RIGH?", "3E+09");
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.MarkerSetBand(1e9, 1.5e9);
            Assert.Equal(new[] { "CALC:MARK:FUNC:BAND:LEFT 1000000000", "CALC:MARK:FUNC:BAND:RIGH 1500000000" }, LastWritten(analyzer, 2));
            sa.MarkerSetBand(2e9, 2.5e9);
            Assert.Equal(new[] { "CALC:MARK:FUNC:BAND:RIGH 2500000000", "CALC:MARK:FUNC:BAND:LEFT 2000000000" }, LastWritten(analyzer, 2));
        }

        [Fact]
        public void MarkerReadGivesTheCountedFrequencyOrTheLevel()
        {
            var analyzer = Analyzer();
            analyzer.Answer("CALC:MARK:FCO:X?", "1000000123");
            analyzer.Answer("CALC:MARK:Y?", "-20.5");
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.MarkerType = "FrequencyCount";
            // FrequencyCount reads the counter query, while Normal reads the marker level.
            Assert.Equal(1000000123, sa.MarkerRead());
            sa.MarkerType = "Normal";
            Assert.Equal(-20.5, sa.MarkerRead());
        }

        [Fact]
        public void ReadTraceParsesAsManyValuesAsTheSweepHasPoints()
        {
            var analyzer = Analyzer();
            analyzer.Answer("TRACE?", "-50.5,-49.25,-48,-47.75,-46,-45");
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            sa.SweepNumPoints = 5;

            // The reply holds six values, but only as many as SweepNumPoints (5) are kept.
            Assert.Equal(new[] { -50.5, -49.25, -48, -47.75, -46 }, sa.ReadTrace());
            // After the read the timeout is expected to be 2000 ms.
            Assert.Equal(2000, analyzer.TimeOut_ms);
        }

        [Fact]
        public void GetPeaksTurnsTheCountAndPairsIntoRows()
        {
            var analyzer = Analyzer();
            analyzer.Answer(":CALC:DATA:PEAKS?", "2,1000000000,-10.5,2000000000,-20.25");

            // The first reply value is the peak count, and each following pair becomes a row of
            // frequency and level. The query carries the threshold, the excursion and FREQ.
            double[,] peaks = new XsaSpectrumAnalyzer(analyzer).GetPeaks(-80, 3);

            Assert.Equal(new double[,] { { 1e9, -10.5 }, { 2e9, -20.25 } }, peaks);
            Assert.Equal(":CALC:DATA:PEAKS? -80,3,FREQ", analyzer.Written.Last());
        }

        [Fact]
        public void FractionalNumbersKeepTheirDecimalPointUnderACommaCulture()
        {
            var analyzer = Analyzer();
            analyzer.Answer(":CALC:DATA:PEAKS?", "1,1000000000.5,-10.5");
            var sa = new XsaSpectrumAnalyzer(analyzer);
            double[,] peaks = null;

            // Every number written inside this call must still use a decimal point, and the peak
            // reply must still parse with one.
            Culture.WithDecimalComma(() =>
            {
                sa.PeakSearchThreshold = -70.5;
                sa.MarkerToXPosition(1000.5);
                sa.TriggerSetup(SpectrumAnalyzerTriggerType.Video, -20.5, null, 2.5);
                peaks = sa.GetPeaks(-80.5, 3);
            });

            Assert.Equal("-70.5", analyzer.Setting("CALC:MARK:PEAK:THR"));
            Assert.Equal("1000.5", analyzer.Setting("CALC:MARK:X"));
            Assert.Equal("-20.5", analyzer.Setting("TRIG:VID:LEV"));
            // The video trigger delay of 2.5 is written as 2.5e-6 s.
            Assert.Equal(2.5e-6, Reply.Number(analyzer.Setting("TRIG:VID:DEL")), 15);
            Assert.Equal(":CALC:DATA:PEAKS? -80.5,3,FREQ", analyzer.Written.Last());
            Assert.Equal(new double[,] { { 1000000000.5, -10.5 } }, peaks);
        }
        #endregion

        #region Presets, alignment and triggers
        [Fact]
        public void PresetSelectsTheAnalyzerPresetsAndTurnsAlignmentOff()
        {
            var analyzer = Analyzer("E4440A");

            new XsaSpectrumAnalyzer(analyzer).Preset();

            // The whole command list is compared, so the PSA preset may send nothing else,
            // including from the constructor.
            Assert.Equal(new[] { "INST:SEL SA", ":SYSTem:PRESet", "*IDN?", "ROSC:OUTP:STATE ON", "CAL:AUTO OFF", "*OPC?" }, analyzer.Written);
        }

        [Fact]
        public void AlignTurnsAutomaticAlignmentOnAndOff()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // Align returns true, and ON and OFF are written as 1 and 0.
            Assert.True(sa.Align("ON"));
            Assert.Equal("1", analyzer.Setting("CAL:AUTO"));
            Assert.True(sa.Align("OFF"));
            Assert.Equal("0", analyzer.Setting("CAL:AUTO"));
        }

        [Theory]
        [InlineData(XsaTriggerType.RelRFBurst, "RFB")]
        [InlineData(XsaTriggerType.AbsRFBurst, "RFB")]
        [InlineData(XsaTriggerType.External1, "EXT1")]
        [InlineData(XsaTriggerType.External2, "EXT2")]
        [InlineData(SpectrumAnalyzerTriggerType.Line, "LINE")]
        [InlineData(SpectrumAnalyzerTriggerType.Video, "VID")]
        [InlineData(SpectrumAnalyzerTriggerType.External, "EXT")]
        [InlineData(SpectrumAnalyzerTriggerType.RFBurst, "RFB")]
        public void TriggerSetupSelectsTheSourceAndItsDelay(string triggerType, string source)
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // A slope of true gives POS, a delay of 2 gives 2E-06, and null for both turns the
            // source's delay state off.
            sa.TriggerSetup(triggerType, -20, true, 2);
            Assert.Equal(source, analyzer.Setting("TRIG:SOUR"));
            Assert.Equal("POS", analyzer.Setting("TRIG:" + source + ":SLOP"));
            Assert.Equal("2E-06", analyzer.Setting("TRIG:" + source + ":DEL"));
            sa.TriggerSetup(triggerType, null, null, null);
            Assert.Equal("TRIG:" + source + ":DEL:STAT 0", analyzer.Written.Last());
        }

        [Fact]
        public void TriggerSetupOfRFBurstsSetsTheLevelType()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // RF burst types set the level type and write the level under the matching REL or ABS
            // header.
            sa.TriggerSetup(XsaTriggerType.RelRFBurst, -20, null, null);
            Assert.Equal("REL", analyzer.Setting("TRIG:RFB:LEV:TYPE"));
            Assert.Equal("-20", analyzer.Setting("TRIG:RFB:LEV:REL"));
            sa.TriggerSetup(XsaTriggerType.AbsRFBurst, -30, null, null);
            Assert.Equal("ABS", analyzer.Setting("TRIG:RFB:LEV:TYPE"));
            Assert.Equal("-30", analyzer.Setting("TRIG:RFB:LEV:ABS"));
        }

        [Fact]
        public void FreeRunNeedsNoDelayAndUnknownTypesAreRefused()
        {
            var analyzer = Analyzer();
            ISpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.TriggerSetup(SpectrumAnalyzerTriggerType.FreeRun, null, null, null);
            // Free run writes only the source, with no slope, level or delay command.
            Assert.Equal(new[] { "TRIG:SOUR IMM" }, analyzer.Written);
            Assert.Throws<Exception>(() => sa.TriggerSetup("Gate", null, null, null));
        }
        #endregion

        #region As a power meter
        [Fact]
        public void MeasurementPresetLeavesZeroSpanTheBandMarkerAndTheAverageDetector()
        {
            var analyzer = Analyzer();
            IMeasurePower power = new XsaSpectrumAnalyzer(analyzer);

            power.MeasurementPreset();

            Assert.Equal("0", analyzer.Setting("FREQ:SPAN"));
            Assert.Equal("8192", analyzer.Setting("SWEEP:POINTS"));
            Assert.Equal("BPOW", analyzer.Setting("CALC:MARK:FUNC"));
            // The left band edge equals the one that a 0.0001 s zero-span sweep gives in the band
            // marker test.
            Assert.Equal(5e-6, Reply.Number(analyzer.Setting("CALC:MARK:FUNC:BAND:LEFT")), 15);
            Assert.Equal("AVER", analyzer.Setting("DET"));
        }

        [Fact]
        public void ExpectedRangeSetsReferenceLevelAttenuationAndA1kHzRbw()
        {
            var analyzer = Analyzer();
            IMeasurePower power = new XsaSpectrumAnalyzer(analyzer);

            // An expected maximum of 10 dBm gives a reference level of 10 and 30 dB of
            // attenuation; a maximum of -30 gives 0 dB.
            power.ExpectedRangeSet(-50, 10, "MHz");
            Assert.Equal("10", analyzer.Setting("DISP:WIND:TRACE:Y:RLEV"));
            Assert.Equal("30", analyzer.Setting("POWER:ATTENUATION"));
            Assert.Equal("1000", analyzer.Setting("BAND:RES"));
            power.ExpectedRangeSet(-50, -30, "MHz");
            Assert.Equal("0", analyzer.Setting("POWER:ATTENUATION"));
        }

        [Fact]
        public void MeasurePowerSweepsAndReturnsTheMarker()
        {
            var analyzer = Analyzer();
            analyzer.Answer("CALC:MARK:Y?", "-23.5");
            IMeasurePower power = new XsaSpectrumAnalyzer(analyzer);

            // With no unit given, the frequency is read as MHz: 1800 is written as 1800000000 Hz.
            power.FrequencySet(1800);

            Assert.Equal(-23.5, power.MeasurePower());
            Assert.Equal("1800000000", analyzer.Setting("FREQ:CENT"));
            power.FrequencySet(2.5, "GHz");
            Assert.Equal("2500000000", analyzer.Setting("FREQ:CENT"));
            // INIT is the second command sent, right after the frequency, so MeasurePower starts a
            // sweep before reading the marker.
            Assert.Equal("INIT", analyzer.Written[1]);
        }
        #endregion
    }
}
