namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// A function generator giving a sine or a DC level.
    /// </summary>
    public interface IFunctionGenerator
    {
        void Reset();
        bool OperationComplete();
        double DcOffset_Volts { get; set; }
        double WaveformAmplitude_Vpp { get; set; }
        double WaveformAmplitude_Vrms { get; set; }
        double WaveformFrequency_kHz { set; }
        /// <summary>
        /// "DC" selects a DC level, anything else a sine.
        /// </summary>
        string WaveformType { set; }
        bool ResolveVoltage(double desiredVoltage_V, double tolerance_V, out double finalVoltage_V);
    }
}
