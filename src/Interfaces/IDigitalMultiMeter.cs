namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// A multimeter that reads one value at a time.
    /// </summary>
    public interface IDigitalMultiMeter
    {
        void Preset();
        int PowerLineCycles { set; }
        /// <summary>
        /// "ACV" or "DCV".
        /// </summary>
        string DmmMeasureMode { set; }
        double MeasureInput { get; }
    }
}
