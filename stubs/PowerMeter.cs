// Small working replacement for the power-meter driver of an instrument-driver library this
// repository does not have: each call sends a dual-channel power meter's SCPI, with the channel
// number in it, and reads back what the meter answers.
using System;
using System.Globalization;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.Drivers
{
    /// <summary>
    /// Power meter driver; the meter's parts are all served by this one object.
    /// </summary>
    public class PowerMeter : IPowerMeter, ISensorSetup, ICalibration, IPwrMtrSystem, ITriggering, IDisplay,
        IChannelSetup, ISimpleCommandSet, IMeasurementAcquisition, IStatus
    {
        private IDirectIO mDirectIO;

        public PowerMeter(IDirectIO directIO)
        {
            mDirectIO = directIO;
        }

        public IDirectIO DirectIOCommands { get { return mDirectIO; } }
        public ISensorSetup SensorSetup { get { return this; } }
        public ICalibration Calibration { get { return this; } }
        public IPwrMtrSystem PwrMtrSystem { get { return this; } }
        public ITriggering Triggering { get { return this; } }
        public IDisplay Display { get { return this; } }
        public IChannelSetup ChannelSetup { get { return this; } }
        public ISimpleCommandSet SimpleCommandSet { get { return this; } }
        public IMeasurementAcquisition MeasurementAcquisition { get { return this; } }
        public IStatus Status { get { return this; } }

        public int DeviceTimeOutmSec
        {
            get { return mDirectIO.TimeOut_ms; }
            set { mDirectIO.TimeOut_ms = value; }
        }

        private void Write(string format, PwrMtrChannel channel, object value)
        {
            mDirectIO.WriteDevice(string.Format(CultureInfo.InvariantCulture, format, (int)channel, value));
        }

        private string Query(string query)
        {
            string reply = "";
            mDirectIO.WriteDevice(query);
            mDirectIO.ReadDevice(ref reply);
            return reply.Trim();
        }

        private double QueryNumber(string query)
        {
            return double.Parse(Query(query), CultureInfo.InvariantCulture);
        }

        private static string State(object onOff)
        {
            return onOff.ToString().ToUpperInvariant();
        }

        #region Sensor setup
        public bool IsSensorESeries(PwrMtrChannel channel)
        {
            return Query("SERV:SENS" + (int)channel + ":TYPE?").StartsWith("E");
        }

        public void SetFrequencyHz(PwrMtrChannel channel, PwrMtrSensorFrequencyType frequencyType, double frequency_Hz)
        {
            Write("SENS{0}:FREQ {1}", channel, frequency_Hz);
        }

        public void SetAutoRangeState(PwrMtrChannel channel, OnOff state)
        {
            Write("SENS{0}:POW:AC:RANG:AUTO {1}", channel, State(state));
        }

        public void SetRange(PwrMtrChannel channel, PwrMtrSensorRange range)
        {
            Write("SENS{0}:POW:AC:RANG {1}", channel, (int)range);
        }
        #endregion

        #region Calibration
        /// <summary>
        /// Runs the calibration; the meter answers 0 when it passed.
        /// </summary>
        public void CalibratePowerMeter(PwrMtrChannel channel, DisplayUserPrompt prompt)
        {
            if (QueryNumber("CAL" + (int)channel + ":ALL?") != 0)
                throw new Exception("Power meter calibration failed");
        }

        public void ZeroPowerMeter(PwrMtrChannel channel, DisplayUserPrompt prompt)
        {
            Write("CAL{0}:ZERO:AUTO ONCE", channel, null);
        }
        #endregion

        #region System and status
        public bool OperationComplete { get { return Query("*OPC?") == "1"; } }

        public string Identity { get { return Query("*IDN?"); } }

        public string SystemErrorMessage { get { return Query("SYST:ERR?"); } }

        public void Reset()
        {
            mDirectIO.WriteDevice("*RST");
        }

        public void ClearSystemErrorQueue()
        {
            mDirectIO.WriteDevice("*CLS");
        }

        public void ClearStatus()
        {
            mDirectIO.WriteDevice("*CLS");
        }

        public void OPC()
        {
            Query("*OPC?");
        }
        #endregion

        #region Triggering, display and channel setup
        public void InitiateContinousState(PwrMtrChannel channel, OnOff state)
        {
            Write("INIT{0}:CONT {1}", channel, State(state));
        }

        public void SetTriggerImmediate(PwrMtrChannel channel)
        {
            Write("TRIG{0}:IMM", channel, null);
        }

        public void SetTriggerDelayState(PwrMtrChannel channel, OnOff state)
        {
            Write("TRIG{0}:DEL:AUTO {1}", channel, State(state));
        }

        public void SetWindowResolution(PwrMtrChannel channel, PwrMtrDisplayResolution resolution)
        {
            Write("DISP:WIND{0}:RES {1}", channel, (int)resolution);
        }

        public void SetChannelSpeed(PwrMtrChannel channel, PwrMtrChannelSpeed speed)
        {
            Write("SENS{0}:SPE {1}", channel, (int)speed);
        }

        public void SetAutoAveragingType(PwrMtrChannel channel, PwrMtrAutoAveraging averaging)
        {
            Write("SENS{0}:AVER:COUN:AUTO {1}", channel, State(averaging));
        }

        public void SetAveragingCount(PwrMtrChannel channel, int count)
        {
            Write("SENS{0}:AVER:COUN {1}", channel, count);
        }
        #endregion

        #region Measurement acquisition
        public double ReadExpectedPower(PwrMtrChannel channel)
        {
            return QueryNumber("READ" + (int)channel + "?");
        }

        public double MeasureExpectedPower(PwrMtrChannel channel)
        {
            return QueryNumber("MEAS" + (int)channel + "?");
        }

        public double FetchExpectedPower(PwrMtrChannel channel)
        {
            return QueryNumber("FETC" + (int)channel + "?");
        }
        #endregion
    }
}
