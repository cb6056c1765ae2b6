/*
 * Checks the unit conversions and model-dependent commands of FG33XXXFunctionGenerator from what
 * it writes to an instrument object identified as a 33xxx model.
 */
using System;
using System.Linq;
using Agilent.Etms.Drivers;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class FunctionGeneratorTests
    {
        [Fact]
        public void SineAmplitudeInVrmsIsSentAsVppAndFrequencyInHz()
        {
            var generator = new InstrumentStandIn("Agilent Technologies,33250A,0,2.06");
            var fg = new FG33XXXFunctionGenerator(generator);

            fg.Reset();
            fg.WaveformType = "SIN";
            fg.WaveformFrequency_kHz = 1.5;
            fg.WaveformAmplitude_Vrms = 1;

            // 1.5 kHz is sent as 1500 Hz and 1 Vrms as 2√2 ≈ 2.83 Vpp, and reading the amplitude
            // back converts it to 1 Vrms again.
            Assert.Equal("1500", generator.Setting("FREQ"));
            Assert.Equal(2 * Math.Sqrt(2), Reply.Number(generator.Setting("VOLT")), 12);
            Assert.Equal(1, fg.WaveformAmplitude_Vrms, 12);
        }

        [Theory]
        [InlineData("33250A", 2)]
        [InlineData("33120A", 0)]
        public void OutputOnIsSentOncePerResetOnTheListedModelsOnly(string model, int expected)
        {
            var generator = new InstrumentStandIn("Agilent Technologies," + model + ",0,2.06");
            var fg = new FG33XXXFunctionGenerator(generator);

            fg.Reset();
            fg.WaveformType = "SIN";
            fg.WaveformFrequency_kHz = 1;
            fg.Reset();
            fg.DcOffset_Volts = 0.1;

            // Two resets on a 33250A give two OUTPUT ON commands, one for each reset; the 33120A
            // never gets one.
            Assert.Equal(expected, generator.Written.Count(c => c == "OUTPUT ON"));
        }

        [Fact]
        public void ResetOfA33120ASetsTheNominal50mV()
        {
            var generator = new InstrumentStandIn("HEWLETT-PACKARD,33120A,0,7.0");

            new FG33XXXFunctionGenerator(generator).Reset();

            // The 0.05 V level is the last command Reset writes to a 33120A.
            Assert.Equal("VOLTage 0.05", generator.Written.Last());
        }

        [Fact]
        public void InDcModeAVrmsRequestGoesToTheOffset()
        {
            var generator = new InstrumentStandIn("Agilent Technologies,33220A,0,2.06");
            var fg = new FG33XXXFunctionGenerator(generator);

            fg.WaveformType = "DC";
            fg.WaveformAmplitude_Vrms = 0.7;

            Assert.Equal("DC", generator.Setting("FUNC"));
            Assert.Equal("0.7", generator.Setting("VOLT:OFFS"));
            // In DC mode the Vrms request sets the offset and VOLT is never written; reading
            // DcOffset_Volts gives back 0.7.
            Assert.Null(generator.Setting("VOLT"));
            Assert.Equal(0.7, fg.DcOffset_Volts);
        }

        [Fact]
        public void ResolveVoltageSetsAndReportsTheDesiredValue()
        {
            var generator = new InstrumentStandIn("Agilent Technologies,33250A,0,2.06");
            double final;

            bool resolved = new FG33XXXFunctionGenerator(generator).ResolveVoltage(0.8, 0.01, out final);

            // On the generator alone, ResolveVoltage writes 0.8 to VOLT unconverted, reports 0.8
            // as final and returns false.
            Assert.False(resolved);
            Assert.Equal(0.8, final);
            Assert.Equal("0.8", generator.Setting("VOLT"));
        }
    }
}
