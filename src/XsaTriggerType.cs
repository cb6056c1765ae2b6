using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// The spectrum analyzer trigger type - use this only for Marconi SA
    /// </summary>
    public abstract class XsaTriggerType : SpectrumAnalyzerTriggerType
    {
        #region Constants
        /// <summary>
        /// The analyzer will use the relative RF BURST trigger - use this for Marconi SA
        /// </summary>
        public const string RelRFBurst = "RelRFBurst";

        /// <summary>
        /// The analyzer will use the absolute RF BURST (10MHz) trigger - use this for Marconi SA
        /// </summary>
        public const string AbsRFBurst = "AbsRFBurst";

        /// <summary>
        /// External 1 as trigger
        /// </summary>
        public const string External1 = "External1";

        /// <summary>
        /// External 2 as trigger
        /// </summary>
        public const string External2 = "External2";
        #endregion
    }

    /// <summary>
    /// The spectrum analyzer RF path setting enumeration
    /// </summary>
    public abstract class XsaRFPath : SpectrumAnalyzerRFPath
    {
        #region Constants
        /// <summary>
        /// Bypass the preselector - use this for Marconi SA
        /// </summary>
        public const string PreselectorBypass = "PreselectorBypass";

        /// <summary>
        /// Use the low noise path - use this for Marconi SA
        /// </summary>
        public const string LowNoise = "LowNoise";
        #endregion
    }
}
