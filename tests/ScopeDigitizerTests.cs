/*
 * Checks DsoScopeDigitizer through IDigitizer against an InstrumentStandIn that holds canned
 * replies to queries and records each command it is sent. Each test registers replies with Answer,
 * calls one driver step, then inspects Written or the value that Setting reports for a header.
 * Oscilloscope() supplies the time step and origin that every capture reads. Waveform() adds the
 * point count, the vertical scale and the binary data block. UnlockedScope and SlowReply wrap the
 * same instrument so that the reference clock reads 0 or reads time out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class ScopeDigitizerTests
    {
        private static InstrumentStandIn Oscilloscope()
        {
            // The identity string is what the driver receives for *IDN?. The XINCrement reply of
            // 3.2E-10 s is 1 / 3125e6, which is the sample spacing the RFData test expects back.
            var scope = new InstrumentStandIn("Agilent Technologies,DSO91304A,MY123,04.50");
            scope.Answer(":WAVeform:XINCrement?", "3.2E-10");
            scope.Answer(":WAVeform:XORigin?", "0");
            return scope;
        }

        /// <summary>
        /// A "#0" block of little-endian 16-bit codes, as the scope sends its waveform.
        /// </summary>
        private static void Waveform(InstrumentStandIn scope, short[] codes, string yIncrement, string yOrigin)
        {
            // The point count is the length of the code array, so the driver is told the block
            // holds exactly as many samples as the test supplies.
            scope.Answer(":ACQuire:POINts?", codes.Length.ToString(CultureInfo.InvariantCulture));
            scope.Answer(":WAVeform:YINCrement?", yIncrement);
            scope.Answer(":WAVeform:YORigin?", yOrigin);
            // BitConverter.GetBytes writes each short in machine byte order, which is
            // little-endian on the usual platforms. For example, 100 becomes the bytes 0x64 0x00
            // after the two-byte "#0" header.
            scope.Answer("WAVeform:DATA?", new byte[] { (byte)'#', (byte)'0' }.Concat(codes.SelectMany(BitConverter.GetBytes)).ToArray());
        }

        /// <summary>
        /// A scope whose external reference is off: its reference clock reads 0 whatever it is told.
        /// </summary>
        private class UnlockedScope : IDirectIO
        {
            /// <summary>
            /// Each UnlockedScope builds its own instrument, with the same time replies as
            /// Oscilloscope().
            /// </summary>
            public InstrumentStandIn Scope = Oscilloscope();
            /// <summary>
            /// Only the exact command "TIMebase:REFClock ON" is swapped for OFF, so the later
            /// reference query reads 0 while every other command passes through unchanged.
            /// </summary>
            public void WriteDevice(string command) { Scope.WriteDevice(command == "TIMebase:REFClock ON" ? "TIMebase:REFClock OFF" : command); }
            public void ReadDevice(ref string reply) { Scope.ReadDevice(ref reply); }
            public byte[] ReadBytes(int count) { return Scope.ReadBytes(count); }
            public void Clear() { Scope.Clear(); }
            public int TimeOut_ms { get { return Scope.TimeOut_ms; } set { Scope.TimeOut_ms = value; } }
        }

        /// <summary>
        /// The expected sample rate of 3125000000 is the reciprocal of the 3.2E-10 XINCrement
        /// reply. The range is for 0 dBm: its peak of sqrt(0.1) V into 50 ohms (0.001 W × 50 Ω × 2
        /// = 0.1 V²) is doubled and then multiplied by 1.25.
        /// </summary>
        [Fact]
        public void SetupCaptureTriggersReadsBackTheRateChecksTheReferenceAndSetsTheRange()
        {
            var scope = Oscilloscope();
            IDigitizer digitizer = new DsoScopeDigitizer(scope);

            digitizer.SetupCapture(1000, 250, 1e-6, 0, 1.0, true, 0);

            Assert.Equal("CHAN3", scope.Setting(":TRIG:TRAN:SOUR"));
            Assert.Equal("CHAN3,1", scope.Setting("TRIG:HTHR"));
            Assert.Equal("3125000000", scope.Setting(":ACQuire:SRATe"));
            Assert.Contains(":ACQuire:SRATe?", scope.Written);
            Assert.Contains("TIMebase:REFClock?", scope.Written);
            Assert.Equal(2 * 1.25 * Math.Sqrt(0.1), Reply.Number(scope.Setting(":CHAN4:RANGE")), 9);
            // :DIGitize must be the second-to-last command, so exactly one more command follows
            // the capture.
            Assert.Equal(":DIGitize", scope.Written[scope.Written.Count - 2]);
        }

        [Fact]
        public void InitializeThrowsWithoutTheExternalReference()
        {
            // UnlockedScope turns the reference clock off, so Initialize must throw a plain
            // Exception rather than continue with an unlocked clock.
            var error = Assert.Throws<Exception>(() => new DsoScopeDigitizer(new UnlockedScope()).Initialize(1000, 250));

            Assert.Equal("External Scope reference failed", error.Message);
        }

        [Fact]
        public void RFDataDecodesTheBinaryBlockIntoVolts()
        {
            var scope = Oscilloscope();
            IDigitizer digitizer = new DsoScopeDigitizer(scope);
            digitizer.FrequencySet_MHz(1000);
            // Each volt value is code × 0.001 + 0.5, so 100 gives 0.6, -200 gives 0.3, and 32767
            // gives 33.267.
            Waveform(scope, new short[] { 100, -200, 300, 0, 32767, 1, 2, 3 }, "0.001", "0.5");
            List<double> data;
            double dt;

            digitizer.RFData(out data, out dt);

            // Only the first five of the eight codes appear, so the driver is expected to drop the
            // last three.
            Assert.Equal(new[] { 0.6, 0.3, 0.8, 0.5, 33.267 }, data);
            // dt equals the 3.2E-10 XINCrement reply, written here as 1 / 3125e6.
            Assert.Equal(1 / 3125e6, dt, 1e-20);
        }

        [Fact]
        public void AcquireDataGivesTheIQOfAToneRotatingAtItsOffsetAtTheReportedSpacing()
        {
            var scope = Oscilloscope();
            scope.Answer(":ACQuire:SRATe?", "4.75E+09");
            IDigitizer digitizer = new DsoScopeDigitizer(scope);
            // 4750 MHz over 2.5 x 400 MHz: the I/Q lies 4.75 input samples apart.
            digitizer.Initialize(1500, 400);
            // 0.2 V peak at 1540 MHz sampled at 4750 MHz, in steps of 10 uV.
            Waveform(scope, Enumerable.Range(0, 2000).Select(n => (short)Math.Round(20000 * Math.Cos(2 * Math.PI * 1540 / 4750.0 * n))).ToArray(), "1E-5", "0");
            List<double> iData, qData;
            double timeIncrement;

            // The input tone sits 40 MHz above the 1500 MHz centre. With 2000 input samples 4.75
            // apart, at most about 421 I/Q points can come out, and the test asks for more than
            // 300.
            digitizer.AcquireData(out timeIncrement, out iData, out qData);

            Assert.True(iData.Count > 300);
            // Every I/Q point must keep the tone's 0.2 V amplitude within 1 %, whatever its phase.
            Assert.All(iData.Zip(qData, (i, q) => Math.Sqrt(i * i + q * q)), magnitude => Assert.InRange(magnitude, 0.198, 0.202));
            Assert.Equal(1 / (2.5 * 400e6), timeIncrement, 1e-20);
            // Each term is the angle turned between neighbouring points: atan2 of their cross
            // product over their dot product. At 40 MHz with 1 ns per point that is 0.04 turn,
            // well under the half turn atan2 can tell apart.
            double turns = Enumerable.Range(1, iData.Count - 1).Sum(n => Math.Atan2(qData[n] * iData[n - 1] - iData[n] * qData[n - 1], iData[n] * iData[n - 1] + qData[n] * qData[n - 1])) / (2 * Math.PI);
            // Total turns divided by the elapsed time gives the offset in Hz, and dividing by 1e6
            // gives MHz, which must be 40 ± 0.1.
            Assert.InRange(turns / ((iData.Count - 1) * timeIncrement) / 1e6, 39.9, 40.1);
        }

        [Fact]
        public void CurrentAmplitudeRecordsTheStationLossThatLaterRangesInclude()
        {
            var scope = Oscilloscope();
            IDigitizer digitizer = new DsoScopeDigitizer(scope);
            digitizer.FrequencySet_MHz(1000);
            digitizer.RangeSet_dBm(3);
            // The reply is an RMS voltage: sqrt(0.05)² / 50 Ω = 1 mW, which is 0 dBm, 3 dB below
            // the 3 dBm range just set.
            scope.Answer("MEASure:RESults?", Math.Sqrt(0.05).ToString("R", CultureInfo.InvariantCulture));

            Assert.Equal(0, digitizer.CurrentAmplitude(), 9);
            digitizer.RangeSet_dBm(0);

            // The new range is the one for -3 dBm (0.1 × 10^-0.3), so the 3 dB between the set
            // range and the measured amplitude is carried into later RangeSet_dBm calls.
            Assert.Equal(2 * 1.25 * Math.Sqrt(0.1 * Math.Pow(10, -0.3)), Reply.Number(scope.Setting(":CHAN4:RANGE")), 9);
        }

        [Fact]
        public async Task CurrentAmplitudeStopsWideningTheRangeOnceItsScalePassesFiveVolts()
        {
            var scope = Oscilloscope();
            IDigitizer digitizer = new DsoScopeDigitizer(scope);
            digitizer.FrequencySet_MHz(1000);
            digitizer.RangeSet_dBm(20);
            scope.Answer("MEASure:RESults?", "6");

            // The call runs on another task so that a driver stuck widening the range cannot hang
            // the test.
            var measuring = Task.Run(() => digitizer.CurrentAmplitude());

            // Assert.Same passes only if the measurement finished before the 30 s delay task.
            Assert.Same(measuring, await Task.WhenAny(measuring, Task.Delay(30000)));
            // A reply of 6 V gives 36 / 50 W, which is 720 mW or about 28.57 dBm.
            Assert.Equal(10 * Math.Log10(1000 * 36 / 50.0), await measuring, 9);
        }

        [Fact]
        public void CalibrateRangeOverFreqCallsTheCallbackAtEachStep()
        {
            var scope = Oscilloscope();
            scope.Answer("MEASure:RESults?", "0.1");
            var steps = new List<double>();

            new DsoScopeDigitizer(scope).CalibrateRangeOverFreq(1000, 2000, (frequency_MHz, amplitude_dBm) => steps.Add(frequency_MHz));

            // The callback fires at 20 steps 50 MHz apart, from 1000 to 1950 MHz; the 2000 MHz end
            // point itself is not reported.
            Assert.Equal(Enumerable.Range(0, 20).Select(n => 1000 + 50.0 * n), steps);
        }

        [Theory]
        [InlineData("External", "TRIG:EDGE:SOUR", "AUX")]
        [InlineData("FreeRun", "TRIG:EDGE:SOUR", "CHAN4")]
        [InlineData("Line", "TRIG:EDGE:SOUR", "LINE")]
        [InlineData("CHAN2", ":TRIG:TRAN:SOUR", "CHAN2")]
        public void TriggerSetupSelectsTheSource(string triggerType, string header, string source)
        {
            var scope = Oscilloscope();

            // Passing false for the slope should produce NEG, and a delay of 2 should produce a
            // timebase position of 2E-06 s.
            new DsoScopeDigitizer(scope).TriggerSetup(triggerType, 0.5, false, 2);

            Assert.Equal(source, scope.Setting(header));
            Assert.Equal("NEG", scope.Setting("TRIG:EDGE:SLOP"));
            Assert.Equal("2E-06", scope.Setting(":TIMEBASE:POSITION"));
        }

        [Fact]
        public void TriggerSetupRefusesAnUnknownType()
        {
            Assert.Throws<Exception>(() => new DsoScopeDigitizer(Oscilloscope()).TriggerSetup("Video", null, null, null));
        }

        [Fact]
        public void TriggeredReadsTheTriggerEventRegisterAndCleanUpResets()
        {
            var scope = Oscilloscope();
            IDigitizer digitizer = new DsoScopeDigitizer(scope);

            scope.Answer(":TER?", "1");
            // The :TER? reply decides the result: "1" means triggered and "0" means not.
            Assert.True(digitizer.Triggered(1000));
            scope.Answer(":TER?", "0");
            Assert.False(digitizer.Triggered(1000));
            digitizer.CleanUp();
            // CleanUp must end with *RST followed by the streaming-off command, in that order.
            Assert.Equal(new[] { "*RST", ":WAVeform:STReaming 0" }, scope.Written.Skip(scope.Written.Count - 2));
        }

        [Fact]
        public void AReplyLateForTheShortTimeoutIsWaitedForWithoutAskingAgain()
        {
            var slow = new SlowReply(Oscilloscope());
            var digitizer = new DsoScopeDigitizer(slow);
            slow.Instrument.Answer(":TER?", "1");

            // The next read throws a TimeoutException; the reply stays queued for the read after
            // it.
            slow.Timeouts = 1;
            Assert.True(digitizer.OperationComplete(1000));
            slow.Timeouts = 1;
            Assert.True(digitizer.Triggered(1000));

            // Each query is written exactly once, so after a timeout the driver reads again
            // without sending the query again.
            Assert.Single(slow.Instrument.Written, "*OPC?");
            Assert.Single(slow.Instrument.Written, ":TER?");
        }
    }
}
