/*
 * Declares a digitizer driver: a capture is set up either in one call or through separate
 * frequency, bandwidth, range, level, averaging and trigger setters. Triggered and
 * OperationComplete take timeouts in milliseconds. Samples come back either as real RF data with
 * its interval or as I/Q lists.
 */
using System.Collections.Generic;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// An instrument used as a digitizer: captures RF samples or I/Q around a centre frequency.
    /// </summary>
    public interface IDigitizer
    {
        void Preset();
        void Reset();
        void Initialize(double CenterFrequency_MHz, double BaseBandBW_MHz);
        void Init();
        void InstrumentPreset();
        void SetupCapture(double centerFrequency_MHz, double baseBandBW_MHz, double captureDuration_S, double stopAmp_dBm, double level, bool posSlope, double delay_us);
        /// <summary>
        /// Takes the same arguments as SetupCapture, plus an average count after stopAmp_dBm.
        /// </summary>
        void SetupAveragesCapture(double centerFrequency_MHz, double baseBandBW_MHz, double captureDuration_S, double stopAmp_dBm, int averages, double level, bool posSlope, double delay_us);
        void SetMaxSampleRate(bool maxSampleRate);
        void FrequencySet_MHz(double frequency_MHz);
        void BasebandBandwidthSet_MHz(double frequency_MHz);
        void FftBandwidthSet(string fftBandwidth);
        void MeasurementTimeSet_S(double time_S);
        void RangeSet_dBm(double range_dBm);
        void LevelSet_V(double max_V, double min_V);
        void AutoScaleY();
        void AverageSet(int? numAverages);
        void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us);
        bool Triggered(int timeout_ms);
        bool OperationComplete(int timeout_ms);
        void RFData(out List<double> data, out double dt);
        void AcquireData(out List<double> iData, out List<double> qData);
        /// <summary>
        /// The two AcquireData overloads differ only in this extra timeIncrement_S out parameter.
        /// </summary>
        void AcquireData(out double timeIncrement_S, out List<double> iData, out List<double> qData);
        double CurrentAmplitude();
        /// <summary>
        /// The DelSetDUT callback is how this method drives the device under test, passing
        /// frequency in MHz and amplitude in dBm.
        /// </summary>
        void CalibrateRangeOverFreq(double startFreq_MHz, double stopFreq_MHz, DelSetDUT SetDUT);
        void CleanUp();
    }
}
