namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// The trigger types every spectrum analyzer accepts.
    /// </summary>
    public abstract class SpectrumAnalyzerTriggerType
    {
        public const string FreeRun = "FreeRun";
        public const string Line = "Line";
        public const string Video = "Video";
        public const string External = "External";
        public const string RFBurst = "RFBurst";
    }
}
