/*
 * Declares an enum of five model types, two of them UNSUPPORTED and UNKNOWN.
 */
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;


namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// Members take default integer values zero to four in declared order.
    /// </summary>
    public enum SpecAnalyzerModelType { PSA, MXA, PXA, UNSUPPORTED, UNKNOWN }; 

}
