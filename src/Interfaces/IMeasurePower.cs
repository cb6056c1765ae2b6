namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// An instrument that measures power.
    /// </summary>
    public interface IMeasurePower
    {
        void MeasurementPreset();
        void ExpectedRangeSet(double minPower, double maxPower, string frequencyUnits);
        void FrequencySet(double frequency, string frequencyUnits = "MHz");
        double MeasurePower();
    }

    /// <summary>
    /// The frequency units IMeasurePower.FrequencySet takes.
    /// </summary>
    internal static class FrequencyUnits
    {
        /// <summary>
        /// The frequency in MHz: Hz, kHz and GHz are scaled, any other units are taken as MHz.
        /// </summary>
        public static double ToMHz(double frequency, string units)
        {
            switch (units?.ToUpperInvariant())
            {
                case "HZ": return frequency / 1e6;
                case "KHZ": return frequency / 1e3;
                case "GHZ": return frequency * 1e3;
                default: return frequency;
            }
        }
    }
}
