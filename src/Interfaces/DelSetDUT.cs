namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// Sets the device under test to a frequency and amplitude; called at each calibration step.
    /// </summary>
    public delegate void DelSetDUT(double frequency_MHz, double amplitude_dBm);
}
