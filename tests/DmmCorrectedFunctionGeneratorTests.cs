/*
 * Runs DmmCorrectedFunctionGenerator on a bench where the 3458A reading is computed from the
 * 33250A's current settings. This lets the tests check three things about the correction loop:
 * whether it converges, what it learns, and which setting it starts from next time.
 */
using System;
using System.Globalization;
using System.Linq;
using Agilent.Etms.Drivers;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class DmmCorrectedFunctionGeneratorTests
    {
        /// <summary>
        /// The example's bench: a 33250A whose output reaches a 3458A through a 5 % loss.
        /// </summary>
        private class Bench
        {
            public InstrumentStandIn Generator = new InstrumentStandIn("Agilent Technologies,33250A,0,2.06");
            public InstrumentStandIn Meter = new InstrumentStandIn("HEWLETT-PACKARD,3458A,0,1");
            public DmmCorrectedFunctionGenerator Source;

            public Bench(string waveformType)
            {
                Meter.TalkOnly = () =>
                {
                    // DC reads the offset, while other waveforms turn VOLT, a peak-to-peak value,
                    // into Vrms by dividing by 2√2 before the 0.95 factor is applied.
                    double volts = Generator.Setting("FUNC") == "DC"
                        ? Reply.Number(Generator.Setting("VOLT:OFFS"))
                        : Reply.Number(Generator.Setting("VOLT")) / 2 / Math.Sqrt(2);
                    return (0.95 * volts).ToString(CultureInfo.InvariantCulture);
                };
                Source = new DmmCorrectedFunctionGenerator(new FG33XXXFunctionGenerator(Generator), new Dmm3458A(Meter));
                Source.Reset();
                Source.WaveformType = waveformType;
                Source.WaveformFrequency_kHz = 1;
            }
        }

        [Fact]
        public void ResolvesASineWithinToleranceAndLearnsTheSetting()
        {
            var bench = new Bench("SIN");
            double final;

            Assert.True(bench.Source.ResolveVoltage(0.5, 0.001, out final));

            Assert.InRange(final, 0.499, 0.501);
            // A sine is measured in ACV mode.
            Assert.Equal("ACV", bench.Meter.Written.Last(c => c.EndsWith("CV")));
            // To read 0.5 V through the loss, the generator must give about 0.5 / 0.95 ≈ 0.526
            // Vrms, and that is what the learned setting holds.
            Assert.InRange(bench.Source.LearnedSourceSettings["1"]["0.5"], 0.499 / 0.95, 0.501 / 0.95);
        }

        [Fact]
        public void ASecondResolveOfTheSameLevelStartsFromTheLearnedSetting()
        {
            var bench = new Bench("SIN");
            double final;
            bench.Source.ResolveVoltage(0.5, 0.001, out final);
            // Learned settings are keyed first by frequency in kHz and then by the requested
            // level, both as strings.
            double learned = bench.Source.LearnedSourceSettings["1"]["0.5"];
            bench.Generator.Written.Clear();

            Assert.True(bench.Source.ResolveVoltage(0.5, 0.001, out final));

            // The first command written is the learned Vrms converted to peak-to-peak, so the
            // resolve starts straight from the learned setting.
            Assert.Equal("VOLTage " + learned * 2 * Math.Sqrt(2) + " VPP", bench.Generator.Written[0]);
        }

        [Fact]
        public void ResolvesADcLevelLearnsItUnderFrequencyZeroAndStartsFromIt()
        {
            var bench = new Bench("DC");
            double final;

            Assert.True(bench.Source.ResolveVoltage(1, 0.001, out final));
            // DC levels are stored under frequency 0, not under the 1 kHz that Bench set.
            double learned = bench.Source.LearnedSourceSettings["0"]["1"];
            bench.Generator.Written.Clear();
            bench.Source.ResolveVoltage(1, 0.001, out final);

            Assert.Equal("DCV", bench.Meter.Written.Last(c => c.EndsWith("CV")));
            Assert.InRange(final, 0.999, 1.001);
            Assert.InRange(learned, 0.999 / 0.95, 1.001 / 0.95);
            // In DC mode the learned value goes straight to the offset, with no Vpp conversion.
            Assert.Equal("VOLTage:OFFSet " + learned, bench.Generator.Written[0]);
        }

        [Fact]
        public void AMeterThatNeverReachesTheLevelFailsAndLearnsNothing()
        {
            var bench = new Bench("SIN");
            bench.Meter.TalkOnly = () => "0";
            double final;

            Assert.False(bench.Source.ResolveVoltage(0.5, 0.001, out final));

            // With the meter stuck at 0 the result is false, final is that last reading, and
            // nothing is stored.
            Assert.Equal(0, final);
            Assert.Empty(bench.Source.LearnedSourceSettings);
        }
    }
}
