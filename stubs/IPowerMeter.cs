// Small working replacement for the power-meter interfaces of an instrument-driver library this
// repository does not have: the meter split into the parts its callers use, and their enums.
namespace Agilent.Etms.Drivers.Interfaces
{
    /// <summary>
    /// The channel number is sent in the meter's commands, so the values are the channel numbers.
    /// </summary>
    public enum PwrMtrChannel { Channel1 = 1, Channel2 = 2 }
    public enum OnOff { Off, On }
    public enum DisplayUserPrompt { NoPrompt }
    public enum PwrMtrSensorFrequencyType { Manual }
    public enum PwrMtrSensorRange { LowRange, HighRange }
    public enum PwrMtrDisplayResolution { OneDigitBeforeDecimal = 1, TwoDigitBeforeDecimal, ThreeDigitBeforeDecimal, FourDigitBeforeDecimal }
    public enum PwrMtrChannelSpeed { PM20dBm = 20, PM40dBm = 40, PM200dBm = 200 }
    public enum PwrMtrAutoAveraging { On }

    public interface IPowerMeter
    {
        IDirectIO DirectIOCommands { get; }
        ISensorSetup SensorSetup { get; }
        ICalibration Calibration { get; }
        IPwrMtrSystem PwrMtrSystem { get; }
        ITriggering Triggering { get; }
        IDisplay Display { get; }
        IChannelSetup ChannelSetup { get; }
        ISimpleCommandSet SimpleCommandSet { get; }
        IMeasurementAcquisition MeasurementAcquisition { get; }
        IStatus Status { get; }
        int DeviceTimeOutmSec { get; set; }
    }

    public interface ISensorSetup
    {
        bool IsSensorESeries(PwrMtrChannel channel);
        void SetFrequencyHz(PwrMtrChannel channel, PwrMtrSensorFrequencyType frequencyType, double frequency_Hz);
        void SetAutoRangeState(PwrMtrChannel channel, OnOff state);
        void SetRange(PwrMtrChannel channel, PwrMtrSensorRange range);
    }

    public interface ICalibration
    {
        void CalibratePowerMeter(PwrMtrChannel channel, DisplayUserPrompt prompt);
        void ZeroPowerMeter(PwrMtrChannel channel, DisplayUserPrompt prompt);
    }

    public interface IPwrMtrSystem
    {
        bool OperationComplete { get; }
        string Identity { get; }
        string SystemErrorMessage { get; }
        void Reset();
        void ClearSystemErrorQueue();
    }

    public interface ITriggering
    {
        void InitiateContinousState(PwrMtrChannel channel, OnOff state);
        void SetTriggerImmediate(PwrMtrChannel channel);
        void SetTriggerDelayState(PwrMtrChannel channel, OnOff state);
    }

    public interface IDisplay
    {
        void SetWindowResolution(PwrMtrChannel channel, PwrMtrDisplayResolution resolution);
    }

    public interface IChannelSetup
    {
        void SetChannelSpeed(PwrMtrChannel channel, PwrMtrChannelSpeed speed);
        void SetAutoAveragingType(PwrMtrChannel channel, PwrMtrAutoAveraging averaging);
    }

    public interface ISimpleCommandSet
    {
        void SetAveragingCount(PwrMtrChannel channel, int count);
        void OPC();
    }

    public interface IMeasurementAcquisition
    {
        double ReadExpectedPower(PwrMtrChannel channel);
        double MeasureExpectedPower(PwrMtrChannel channel);
        double FetchExpectedPower(PwrMtrChannel channel);
    }

    public interface IStatus
    {
        void ClearStatus();
    }
}
