namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// A pulse source used as a bus-triggered burst trigger.
    /// </summary>
    public interface ITriggerSource
    {
        void Preset();
        void SetTriggerSetup(bool positivePolarity, double width_uS, double vpp_V, double offset, bool tracking);
        void SetTriggerPolarity(bool positivePolarity);
        void SetOffset(double time_nsec);
        void SetFreq(double freq_kHz);
        void SetBurst(bool burstOn);
        void SendTrigger();
        void SetAmplitude(double vpp_volts);
    }
}
