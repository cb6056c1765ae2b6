using System.Globalization;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    /// <summary>
    /// Reads a stand-in's reply as a number.
    /// </summary>
    internal static class Reply
    {
        public static double Number(string reply)
        {
            return double.Parse(reply, CultureInfo.InvariantCulture);
        }
    }
}
