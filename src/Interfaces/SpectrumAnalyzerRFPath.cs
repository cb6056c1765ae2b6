namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// The RF path every spectrum analyzer accepts.
    /// </summary>
    public abstract class SpectrumAnalyzerRFPath
    {
        public const string Standard = "Standard";
    }
}
