/*
 * Declares a continuous-wave source driver: amplitude and frequency, RF output state, presets,
 * path, attenuator hold, and read-only leveling and reference-lock status.
 */
namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// A continuous-wave signal source.
    /// </summary>
    public interface ICwSource
    {
        double Amplitude_dBm { get; set; }
        double Frequency_MHz { get; set; }
        bool IsUnleveled { get; }
        void PowerOnPreset();
        void Preset();
        bool RFState { get; set; }
        /// <summary>
        /// The out parameter is assigned on every normal return, whatever the bool says.
        /// </summary>
        bool ResolveAmplitude(double desiredAmplitude_dBm, double tolerance_dB, out double finalAmplitude_dBm);
        string RFPath { get; set; }
        bool AttenuatorHoldState { get; set; }
        bool LockedToExternalReference { get; }
    }
}
