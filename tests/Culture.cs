using System;
using System.Globalization;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    internal static class Culture
    {
        /// <summary>
        /// Runs the action under a culture that writes decimals with a comma.
        /// </summary>
        public static void WithDecimalComma(Action action)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
