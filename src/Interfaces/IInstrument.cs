/*
 * Declares the members every instrument driver shares: reset, operation-complete checks with or
 * without a timeout, model number and I/O timeout.
 */
namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// What every instrument offers.
    /// </summary>
    public interface IInstrument
    {
        void Reset();
        bool OperationComplete();
        bool OperationComplete(int Timeout_ms);
        string ModelNumber { get; }
        int TimeOut_ms { get; set; }
    }
}
