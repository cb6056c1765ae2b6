/*
 * Exercises XsaDigitizer against an instrument object that identifies as an N9030A. Each test
 * primes replies with Answer, drives the digitizer through IDigitizer, and then checks the
 * commands in Written or the value Setting gives back for a header. The assertions pin down
 * several behaviours: unit conversions such as MHz to Hz and a sample rate of 2.5 times the
 * bandwidth, the choice of preamp and attenuator from the expected power, how fetched I/Q values
 * are split into pairs, and how status queries are waited on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.Etms.Drivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class AnalyzerDigitizerTests
    {
        /// <summary>
        /// An N9030A whose sweeps complete at once.
        /// </summary>
        private static InstrumentStandIn Analyzer()
        {
            var analyzer = new InstrumentStandIn("Agilent Technologies,N9030A,MY123,A.14.04");
            analyzer.Answer("STAT:OPER?", "8");
            return analyzer;
        }

        [Fact]
        public void SetupCaptureSetsFrequencyRateTimeAttenuatorAndTriggerAndWaitsForTheSweep()
        {
            var analyzer = Analyzer();
            IDigitizer digitizer = new XsaDigitizer(analyzer);

            // Read from the assertions, the arguments are 1000 MHz centre, 40 MHz bandwidth, 1 ms
            // capture and -10 dBm expected. 40 × 2.5 gives the 100 MHz rate, and -10 dBm gives 10
            // dB attenuation with the preamp off.
            digitizer.SetupCapture(1000, 40, 1e-3, -10, 1.2, true, 0);

            Assert.Contains(":SYSTem:PRESet", analyzer.Written);
            Assert.Equal("1000000000", analyzer.Setting("FREQ:CENT"));
            Assert.Equal("100000000", analyzer.Setting("WAV:SRAT"));
            Assert.Equal("0.001", analyzer.Setting("WAV:SWE:TIME"));
            // Rate and time are written and then queried back, so both queries appear in the log.
            Assert.Contains("WAV:SRAT?", analyzer.Written);
            Assert.Contains("WAV:SWE:TIME?", analyzer.Written);
            Assert.Equal("10", analyzer.Setting("POWER:ATTENUATION"));
            Assert.Equal("0", analyzer.Setting("POW:GAIN"));
            Assert.Equal("EXT1", analyzer.Setting("TRIG:WAV:SOUR"));
            // Waiting for the sweep is the last step: the final command written is the
            // operation-status query.
            Assert.Equal("STAT:OPER?", analyzer.Written[analyzer.Written.Count - 1]);
        }

        [Fact]
        public void AtOrBelowMinus40dBmThePreampIsOnAndTheMaxRateIs400MHz()
        {
            var analyzer = Analyzer();
            IDigitizer digitizer = new XsaDigitizer(analyzer);

            // At -40 dBm the preamp turns on and attenuation becomes 15, not the 10 used at -10
            // dBm.
            digitizer.SetupCapture(1000, 40, 1e-3, -40, 1.2, true, 0);
            Assert.Equal("1", analyzer.Setting("POW:GAIN"));
            Assert.Equal("15", analyzer.Setting("POWER:ATTENUATION"));
            digitizer.SetMaxSampleRate(true);
            Assert.Equal("400000000", analyzer.Setting("WAV:SRAT"));
        }

        [Fact]
        public void AcquireDataParsesThePairsIntoIAndQ()
        {
            var analyzer = Analyzer();
            analyzer.Answer("DISP:WAV:VIEW2:WIND:TRAC:Y:PDIV?", "0.2");
            // Five values make two full pairs, (0.1, 0.2) and (-0.3, 0.4); the trailing 0.5 has no
            // partner and is dropped.
            analyzer.Answer("FETCH:WAV0?", "0.1,0.2,-0.3,0.4,0.5");
            IDigitizer digitizer = new XsaDigitizer(analyzer);
            digitizer.Initialize(1000, 40);
            List<double> iData, qData;
            double timeIncrement;

            digitizer.AcquireData(out timeIncrement, out iData, out qData);

            Assert.Equal(new[] { 0.1, -0.3 }, iData);
            Assert.Equal(new[] { 0.2, 0.4 }, qData);
            // With 40 MHz given to Initialize the rate is 100 MHz, so one sample lasts 1 / 100e6 =
            // 1e-8 s.
            Assert.Equal(1e-8, timeIncrement, 1e-20);
        }

        [Fact]
        public void RFDataHandsBackTheToneAtTheCentrePlusTheIQOffsetAtTheSpacingItGives()
        {
            var analyzer = Analyzer();
            // I/Q rotating at 5 MHz, sampled at 2.5 x 80 MHz.
            analyzer.Answer("FETCH:WAV0?", string.Join(",", Enumerable.Range(0, 200).Select(n => string.Format(CultureInfo.InvariantCulture,
                "{0},{1}", Math.Cos(2 * Math.PI * 5 / 200.0 * n), Math.Sin(2 * Math.PI * 5 / 200.0 * n)))));
            IDigitizer digitizer = new XsaDigitizer(analyzer);
            // An 80 MHz bandwidth gives a 200 MHz rate, so 5 cycles per 200 samples is a 5 MHz
            // offset and the tone should land at 2600 + 5 = 2605 MHz.
            digitizer.SetupCapture(2600, 80, 1e-3, -6, 1.2, true, 0);
            List<double> data;
            double dt;

            digitizer.RFData(out data, out dt);

            // A real tone at f crosses zero 2f times per second, so sign changes divided by twice
            // the span (Count - 1) × dt estimate f; the result must be within 2 MHz of 2605.
            int signChanges = data.Zip(data.Skip(1), (a, b) => a * b < 0 ? 1 : 0).Sum();
            Assert.InRange(signChanges / (2 * (data.Count - 1) * dt) / 1e6, 2603, 2607);
        }

        [Fact]
        public void SetMaxSampleRateOffReappliesTheBandwidthGivenToInitialize()
        {
            var analyzer = Analyzer();
            IDigitizer digitizer = new XsaDigitizer(analyzer);
            digitizer.Initialize(2000, 40);

            digitizer.SetMaxSampleRate(false);

            // Turning the maximum rate off returns to 2.5 × 40 = 100 MHz from Initialize, not the
            // 400 MHz maximum.
            Assert.Equal("WAV:SRAT 100 MHz", analyzer.Written.Last(c => c.StartsWith("WAV:SRAT ")));
        }

        [Fact]
        public void CurrentAmplitudeRecordsTheMarkerAsLossThatLaterRangesAdd()
        {
            var analyzer = Analyzer();
            analyzer.Answer("CALC:MARK1:Y?", "-5");
            IDigitizer digitizer = new XsaDigitizer(analyzer);

            digitizer.FrequencySet_MHz(2000);
            Assert.Equal(-5, digitizer.CurrentAmplitude());
            digitizer.RangeSet_dBm(0);
            // With no loss, 0 dBm gives 2√2 × √0.5 / 10 = 0.2 per division, as checked below at
            // 50000 MHz; here the recorded marker loss turns the 10^0 factor into 10^-0.25.
            Assert.Equal(2 * Math.Sqrt(2) * Math.Sqrt(0.5 * Math.Pow(10, -0.25)) / 10, Reply.Number(analyzer.Setting(":DISP:WAV:VIEW2:WIND:TRAC:Y:PDIV")), 9);
            Assert.Equal("20", analyzer.Setting("POWER:ATTENUATION"));

            // At the top of the table there is no point above to interpolate to: no loss is added.
            digitizer.FrequencySet_MHz(50000);
            digitizer.RangeSet_dBm(0);
            Assert.Equal(0.2, Reply.Number(analyzer.Setting(":DISP:WAV:VIEW2:WIND:TRAC:Y:PDIV")), 9);
        }

        [Fact]
        public void FftBandwidthIsAutoOrMaxOnly()
        {
            var analyzer = Analyzer();
            IDigitizer digitizer = new XsaDigitizer(analyzer);

            digitizer.FftBandwidthSet("Auto");
            Assert.Equal("1", analyzer.Setting("IFP:AUTO"));
            digitizer.FftBandwidthSet("Max");
            Assert.Equal("B140M", analyzer.Setting("IFP"));
            // Assert.Throws requires exactly Exception, not a subtype, for any choice other than
            // Auto or Max.
            Assert.Throws<Exception>(() => digitizer.FftBandwidthSet("Min"));
        }

        [Fact]
        public void TriggeredWhenTheOperationConditionIsZero()
        {
            var analyzer = Analyzer();
            IDigitizer digitizer = new XsaDigitizer(analyzer);

            analyzer.Answer(":STATus:OPERation:CONDition?", "0");
            Assert.True(digitizer.Triggered(1000));
            // Any non-zero condition, such as 16, reads as not triggered.
            analyzer.Answer(":STATus:OPERation:CONDition?", "16");
            Assert.False(digitizer.Triggered(1000));
        }

        [Fact]
        public void AReplyLateForTheShortTimeoutIsWaitedForWithoutAskingAgain()
        {
            var slow = new SlowReply(Analyzer());
            var digitizer = new XsaDigitizer(slow);
            slow.Instrument.Answer(":STATus:OPERation:CONDition?", "0");

            // Timeouts = 1 makes the next read time out once, and each call must still return
            // true.
            slow.Timeouts = 1;
            Assert.True(digitizer.OperationComplete(1000));
            slow.Timeouts = 1;
            Assert.True(digitizer.Triggered(1000));

            // Assert.Single with a value checks that each query was written exactly once, so the
            // driver waited for the late reply instead of asking again.
            Assert.Single(slow.Instrument.Written, "*OPC?");
            Assert.Single(slow.Instrument.Written, ":STATus:OPERation:CONDition?");
        }
    }
}
