using System;
using System.Globalization;
using Agilent.Etms.Drivers;
using Agilent.Etms.MeasurementDrivers;

namespace Agilent.Etms.MeasurementDrivers.Example
{
    /// <summary>
    /// A 33250A generator stand-in cabled through a 5 % loss to a 3458A multimeter stand-in; the
    /// multimeter-corrected generator resolves 0.5 Vrms of a 1 kHz sine.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var generator = new InstrumentStandIn("Agilent Technologies,33250A,0,2.06");
            var meter = new InstrumentStandIn("HEWLETT-PACKARD,3458A,0,1");
            // The meter reads what the generator was last set to, less the cable's 5 %.
            meter.TalkOnly = () =>
            {
                double volts = generator.Setting("FUNC") == "DC"
                    ? double.Parse(generator.Setting("VOLT:OFFS"), CultureInfo.InvariantCulture)
                    : double.Parse(generator.Setting("VOLT"), CultureInfo.InvariantCulture) / 2 / Math.Sqrt(2);
                return (0.95 * volts).ToString(CultureInfo.InvariantCulture);
            };

            var source = new DmmCorrectedFunctionGenerator(new FG33XXXFunctionGenerator(generator), new Dmm3458A(meter));
            source.Reset();
            source.WaveformType = "SIN";
            source.WaveformFrequency_kHz = 1;

            double desired = 0.5, tolerance = 0.001, final;
            bool withinTolerance = source.ResolveVoltage(desired, tolerance, out final);

            Console.WriteLine("Desired:           {0} Vrms", desired);
            Console.WriteLine("Final reading:     {0:F5} Vrms", final);
            Console.WriteLine("Within tolerance:  {0}", withinTolerance);
            Console.WriteLine("Learned setting:   {0:F5} Vrms", source.LearnedSourceSettings["1"]["0.5"]);
        }
    }
}
