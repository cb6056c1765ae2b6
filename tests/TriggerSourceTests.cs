/*
 * Checks that the function-generator trigger source turns its calls into the expected instrument
 * commands. Each test gets a fresh recording instrument, then reads back either the last value
 * stored under a command header or the raw written lines. Since every test builds its own
 * generator, no settings carry over between tests.
 */
using System.Linq;
using Agilent.Etms.Drivers;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class TriggerSourceTests
    {
        /// <summary>
        /// Each call returns a new instrument built from the same identity string.
        /// </summary>
        private static InstrumentStandIn PulseGenerator()
        {
            return new InstrumentStandIn("Agilent Technologies,33522B,0,2.09");
        }

        [Fact]
        public void PresetSendsAPositive5VPulseOnABusTriggeredBurst()
        {
            var generator = PulseGenerator();

            new FG33XXXTriggerSource(generator).Preset();

            Assert.Equal("PULS", generator.Setting("FUNC"));
            // The width is parsed back to a number and compared to 15 decimal places, so 16 ns
            // must match exactly.
            Assert.Equal(16E-9, Reply.Number(generator.Setting("FUNC:PULS:WIDT")), 15);
            Assert.Equal("5", generator.Setting("VOLT:LEV:IMM:AMPL"));
            Assert.Equal("2.5", generator.Setting("VOLT:LEV:IMM:OFFS"));
            Assert.Equal("BUS", generator.Setting("TRIG:SOUR"));
            Assert.Equal("1", generator.Setting("BM:STATE"));
        }

        [Fact]
        public void TriggerSetupSendsThePulseAndTheTrackingItIsGiven()
        {
            var generator = PulseGenerator();
            var trigger = new FG33XXXTriggerSource(generator);

            trigger.SetTriggerSetup(false, 2, 3, 1.5, false);
            Assert.Equal("0", generator.Setting("SOUR1:TRAC"));
            // The width of 2 is sent as 2E-6, and the false first argument negates the 3 and 1.5
            // level values.
            Assert.Equal(2E-6, Reply.Number(generator.Setting("FUNC:PULS:WIDT")), 15);
            Assert.Equal("-3", generator.Setting("VOLT:LEV:IMM:AMPL"));
            Assert.Equal("-1.5", generator.Setting("VOLT:LEV:IMM:OFFS"));
            trigger.SetTriggerSetup(true, 2, 3, 1.5, true);
            Assert.Equal("1", generator.Setting("SOUR1:TRAC"));
        }

        [Fact]
        public void ADelayIsSentAsPhaseOfThePeriod()
        {
            var generator = PulseGenerator();
            var trigger = new FG33XXXTriggerSource(generator);

            trigger.SetFreq(1000);
            trigger.SetOffset(100);

            // A frequency of 1000 is sent as 1000000, giving a 1 µs period; the offset of 100 then
            // matches 100e-9 / 1e-6 × 360 = 36 degrees of phase.
            Assert.Equal("1000000", generator.Setting("FREQ"));
            Assert.Equal("PHASe 36", generator.Written.Last());
        }

        [Fact]
        public void ANonZeroDelayThatWouldRoundToZeroStillSendsSomePhase()
        {
            var generator = PulseGenerator();
            var trigger = new FG33XXXTriggerSource(generator);

            trigger.SetFreq(1);
            trigger.SetOffset(1);

            // Here 1e-9 / 1e-3 × 360 is 0.00036 degrees, so the test expects 0.1 instead of a zero
            // phase.
            Assert.Equal("PHASe 0.1", generator.Written.Last());
        }

        [Fact]
        public void NegativePolarityNegatesAmplitudeAndOffset()
        {
            var generator = PulseGenerator();
            var trigger = new FG33XXXTriggerSource(generator);
            trigger.Preset();

            trigger.SetTriggerPolarity(false);

            // After a preset, a polarity change must end with the negated levels, then the bus
            // trigger source and the burst state, in this order.
            Assert.Equal(new[] { "VOLT -5", "VOLT:OFFS -2.5", "TRIG:SOUR BUS", "BM:STATE ON" }, generator.Written.Skip(generator.Written.Count - 4));
        }
    }
}
