/*
 * Checks EsgCwSourceDriver in three ways: the model field of the identity picks the inner driver
 * or gets the instrument refused, property writes read back, and status replies map to the
 * unleveled and external-reference flags.
 */
using System;
using Agilent.Etms.Drivers;
using Agilent.Etms.DutDrivers.SS;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class CwSourceTests
    {
        [Fact]
        public void AnMxgIsDrivenThroughEveryMember()
        {
            // Spaces after the commas in the identity are tolerated, and the model is still
            // recognised as N5181A.
            var generator = new InstrumentStandIn("Agilent Technologies, N5181A, MY123, A.01.80");
            // A condition of 2 reports unleveled and 0 reports leveled; EXT from ROSC:SOUR?
            // reports locked to an external reference, while INT does not.
            generator.Answer("STAT:QUES:POW:COND?", "2");
            generator.Answer("ROSC:SOUR?", "EXT");
            ICwSource source = new EsgCwSourceDriver(generator);

            source.Amplitude_dBm = -12.5;
            source.Frequency_MHz = 2400;
            source.RFState = true;
            source.AttenuatorHoldState = true;

            Assert.Equal(-12.5, source.Amplitude_dBm);
            Assert.Equal(2400, source.Frequency_MHz);
            Assert.True(source.RFState);
            Assert.True(source.AttenuatorHoldState);
            Assert.True(source.IsUnleveled);
            Assert.True(source.LockedToExternalReference);
            source.Preset();
            source.PowerOnPreset();
            // Preset writes SYST:PRES and PowerOnPreset writes SYST:PRES:PERS, in that order, as
            // the last two commands.
            Assert.Equal(new[] { "SYST:PRES", "SYST:PRES:PERS" }, generator.Written.GetRange(generator.Written.Count - 2, 2));
        }

        [Fact]
        public void ALevelledSourceOnItsInternalReference()
        {
            var generator = new InstrumentStandIn("Agilent Technologies,N5181A,MY123,A.01.80");
            generator.Answer("STAT:QUES:POW:COND?", "0");
            generator.Answer("ROSC:SOUR?", "INT");
            var source = new EsgCwSourceDriver(generator);

            source.AttenuatorHoldState = false;

            Assert.False(source.IsUnleveled);
            Assert.False(source.LockedToExternalReference);
            Assert.False(source.AttenuatorHoldState);
        }

        [Theory]
        [InlineData("E8257D", typeof(PsgDutDriver))]
        [InlineData("E4438C", typeof(EsgDutDriver))]
        public void TheModelPicksTheDriver(string model, Type driver)
        {
            var source = new EsgCwSourceDriver(new InstrumentStandIn("Agilent Technologies," + model + ",US123,C.05.83"));

            // E8257D is served by PsgDutDriver and E4438C by EsgDutDriver.
            Assert.IsType(driver, source.Source);
        }

        [Theory]
        [InlineData("Agilent Technologies,N9030A,MY123,A.14.04", "N9030A is not a supported model number for the EsgCwSourceDriver")]
        [InlineData("Agilent Technologies", "0 is not a supported model number for the EsgCwSourceDriver")]
        public void OtherModelsAreRefused(string identity, string message)
        {
            var error = Assert.Throws<Exception>(() => new EsgCwSourceDriver(new InstrumentStandIn(identity)));

            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void ResolveAmplitudeReturnsFalseWithTheReadBackAmplitude()
        {
            var generator = new InstrumentStandIn("Agilent Technologies,N5181A,MY123,A.01.80");
            double final;

            // ResolveAmplitude returns false here; final is the -20 just set, and POW? being the
            // last command shows that value was read back.
            Assert.False(new EsgCwSourceDriver(generator).ResolveAmplitude(-20, 0.1, out final));

            Assert.Equal(-20, final);
            Assert.Equal("POW?", generator.Written[generator.Written.Count - 1]);
        }
    }
}
