using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// A power sensor on a power meter.
    /// </summary>
    public interface IPowerSensor
    {
        IPowerMeter PowerMeter { get; }
        PwrMtrChannel Channel { get; set; }
        string SerialNumber { get; }
        bool CalMeter();
        bool ZeroMeter();
        /// <summary>
        /// "FreeRun", "Immediate" or "WithDelay".
        /// </summary>
        string TriggerMode { get; set; }
        int Resolution { get; set; }
        int ReadingsPerSecond { get; set; }
        /// <summary>
        /// -1 selects auto averaging.
        /// </summary>
        int NumAverages { get; set; }
        /// <summary>
        /// "Auto", "Low" or "High".
        /// </summary>
        string SensorRange { get; set; }
        double Frequency_MHz { get; set; }
        void SetAveragingToAuto();
        double ReadPower();
        double MeasPower();
        double FetchPower();
        string FWRev { get; }
        void ClearStatus();
        string GetError();
        string GetErrorText();
        int GetErrorNumber();
        void ClearErrorQueue();
        bool IsDualRange { get; }
    }
}
