/*
 * Checks what Dmm3458A writes on preset and on mode changes, and that it returns the meter's
 * talk-only reading.
 */
using System;
using Agilent.Etms.Drivers;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class MultimeterTests
    {
        [Fact]
        public void PresetThenDcvReadsTheMetersReading()
        {
            var meter = new InstrumentStandIn("HEWLETT-PACKARD,3458A,0,1") { TalkOnly = () => "1.25" };
            var dmm = new Dmm3458A(meter);

            dmm.Preset();
            dmm.PowerLineCycles = 10;
            dmm.DmmMeasureMode = "DCV";

            Assert.Equal(1.25, dmm.MeasureInput);
            // The six preset commands come first, followed by NPLC and then the mode, in exactly
            // this order.
            Assert.Equal(new[] { "PRESET NORM", "END ON", "ARANGE ON", "TARM AUTO", "TRIG SYN", "NRDGS 1,AUTO", "NPLC 10", "DCV" },
                meter.Written);
        }

        [Fact]
        public void MeasureModeRefusesModesOtherThanAcvAndDcv()
        {
            var meter = new InstrumentStandIn("HEWLETT-PACKARD,3458A,0,1");

            // An unsupported mode throws before any command is written.
            Assert.Throws<Exception>(() => new Dmm3458A(meter).DmmMeasureMode = "OHM");
            Assert.Empty(meter.Written);
        }
    }
}
