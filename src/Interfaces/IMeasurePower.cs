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
}
