/*
 * Declares a spectrum analyzer driver: settings are properties and actions are methods. A few
 * settings are write-only (RFPath, AdcDitherState, InputCouplingDCState). Others are read-only
 * status (ModelType, OperationalStatusByte, ReferenceFrequencyLocked, the preamp frequency
 * limits). The methods cover sweeps, markers, presets, alignment, trace reads and peak lists.
 */
using System;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// A spectrum analyzer: settings, markers, traces, presets, alignment and triggers.
    /// </summary>
    public interface ISpectrumAnalyzer
    {
        double Frequency_MHz { get; set; }
        double FrequencySpan_MHz { get; set; }
        double ReferenceLevel_dBm { get; set; }
        double ReferenceLevel_mV { get; set; }
        /// <summary>
        /// Zero or below selects automatic RBW.
        /// </summary>
        double ResolutionBandwidth_MHz { get; set; }
        double VideoBandwidth_MHz { get; set; }
        double SweepTime_s { get; set; }
        bool SweepContinuousState { get; set; }
        bool PreampOnState { get; set; }
        int SweepNumPoints { get; set; }
        double PeakSearchThreshold { get; set; }
        int NumAverages { get; set; }
        /// <summary>
        /// A negative value selects automatic attenuation.
        /// </summary>
        int Attenuation_dB { get; set; }
        bool InternalReferenceState { get; set; }
        bool InternalReferenceOutState { get; set; }
        SpecAnalyzerModelType ModelType { get; }
        string MarkerFunction { get; set; }
        string MarkerType { get; set; }
        /// <summary>
        /// Write-only; SpectrumAnalyzerRFPath.Standard names the path every analyzer accepts.
        /// </summary>
        string RFPath { set; }
        string VerticalScaleType { get; set; }
        bool AdcDitherState { set; }
        bool InputCouplingDCState { set; }
        string TraceDetector { get; set; }
        string SweepType { get; set; }
        double PreampMinFreq_MHz { get; }
        string OperationalStatusByte { get; }
        string FrequencyReferenceInType { get; set; }
        /// <summary>
        /// Spelled with a lower-case hz, unlike PreampMinFreq_MHz, so callers must use this exact
        /// name.
        /// </summary>
        double PreampMaxFreq_Mhz { get; }
        bool ReferenceFrequencyLocked { get; }
        string TraceAverageType { get; set; }
        double YScale_dB { get; set; }

        void TakeSweep();
        /// <summary>
        /// This overload's waitForOPC lets the caller choose whether to wait for operation
        /// complete.
        /// </summary>
        void TakeSweep(bool waitForOPC);
        void RestartMeasurement();
        void PreselectorCenter();
        void MarkerToCenter();
        void MarkerToXPosition(double position);
        void MarkerToPeak();
        void MarkerToParameterPeak();
        void MarkerToNextPeakLeft();
        void MarkerToNextPeak();
        void MarkerToNextPeakRight();
        double MarkerRead();
        double MarkerReadXAxis();
        void MarkerSetBand(double start, double stop);
        void Preset();
        void InstrumentPreset();
        bool Align(string type);
        void MarkerOffset();
        /// <summary>
        /// One overload fills an Array the caller supplies; the other returns a double array.
        /// </summary>
        void ReadTrace(Array TraceData);
        double[] ReadTrace();
        /// <summary>
        /// Same signature as IDigitizer.TriggerSetup; triggerType takes the names in
        /// SpectrumAnalyzerTriggerType, and level, slope and delay may each be null.
        /// </summary>
        void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us);
        double[,] GetPeaks(double threshold, double excursion);
    }
}
