using System;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers;
using System.ComponentModel;
using System.Text;

namespace Agilent.Etms.MeasurementDrivers
{
    #region User friendly properties

    /// <summary>
    /// User friendly wrapper object for accessing the power sensor device (No specific instruments).
    /// </summary>
    public class PowerSensorWithEPM : IPowerSensor, IInstrument, IMeasurePower
    {
        #region internal variables

        /// <summary>
        /// The driver is created once in the constructor and all commands go through it. The cached
        /// fields below hold the last requested values, which are not read back from the meter.
        /// </summary>
        IPowerMeter mPowerMeter;
        string mModelNumber = "";
        PwrMtrChannel mChannel = PwrMtrChannel.Channel1;
        string mTriggerMode = "FreeRun";
        int mResolution = 3;
        int mReadingsPerSecond = 20;
        /// <summary>
        /// -1 means auto averaging. The other fields default to free run, three-digit resolution,
        /// 20 readings per second, auto range and 50 MHz.
        /// </summary>
        int mNumAverages = -1;
        string mSensorRange = "Auto";
        double mFrequency_MHz = 50.0;
        #endregion 

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerSensorWithEPM"/> class with direct instrument IO object.
        /// </summary>
        /// <param name="directIO">IDirectIO object for direct IO (SCPI) communication with the instrument</param>
        public PowerSensorWithEPM(IDirectIO directIO)
        {
            mPowerMeter = new PowerMeter(directIO);
        }
        #endregion

        /// <summary>
        /// The Agilent.Etms.Drivers.Interfaces.IPowerMeter driver interface
        /// </summary>
        public IPowerMeter PowerMeter
        {
            get
            {
                return this.mPowerMeter;
            }
        }

        /// <summary>
        /// Gets / Sets the power sensor channel.
        /// </summary>
        /// <value>One of the Agilent.Etms.Drivers.Interfaces.PwrMtrChannel values.</value>
        public PwrMtrChannel Channel
        {
            get
            {
                return this.mChannel;
            }
            set
            {
                // make sure to select Channel1 for meters with only 1 channel
                string meterID = "";
                // The cached model number belongs to the previous channel.
                this.mModelNumber = "";
                // Every set of Channel queries the meter's identity first, so setting it needs a
                // live connection even when the value does not change.
                this.PowerMeter.DirectIOCommands.WriteDevice("*idn?");
                this.PowerMeter.DirectIOCommands.ReadDevice(ref meterID);
                string[] meterIDArray = meterID.Split(',');
                // The identity reply must contain at least two comma-separated fields. When the
                // second (model) field contains "U", the requested value is dropped and Channel1
                // is kept, because such meters have one channel.
                if (meterIDArray[1].Contains("U"))
                {
                    this.mChannel = PwrMtrChannel.Channel1;
                    return;
                }
                this.mChannel = value;
            }
        }

        /// <summary>
        /// Queries the power sensor device for its model number.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                // The model number is queried once and cached after the first non-empty reply,
                // until Channel is set again.
                if (string.IsNullOrEmpty(this.mModelNumber))
                {
                    var command = new StringBuilder("SERVice:SENSor");
                    // The channel's numeric enum value is appended to build the query, giving
                    // "SERVice:SENSor<n>:TYPE?".
                    int channel = (int)this.Channel;
                    command.Append(channel.ToString());
                    command.Append(":TYPE?");
                    this.mModelNumber = this.QueryDevice(command.ToString());
                    return this.mModelNumber;
                }
                else
                {
                    return this.mModelNumber;
                }
            }
        }

        /// <summary>
        /// Queries the power sensor device for its serial number.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Only E-series sensors answer the serial-number query. Other sensors get the
                // literal "NotESeries" instead of a meter query.
                if (this.PowerMeter.SensorSetup.IsSensorESeries(this.Channel))
                {
                    var command = new StringBuilder("SERVice:SENSor");
                    int channel = (int)this.Channel;
                    command.Append(channel.ToString());
                    command.Append(":SNUM?");
                    return this.QueryDevice(command.ToString());
                }
                return "NotESeries";
            }
        }

        private void SetMeterFrequency(double frequency_MHz)
        {
            // The meter takes hertz, so 50 MHz is sent as 5e7 Hz with manual frequency type.
            PowerMeter.SensorSetup.SetFrequencyHz(Channel, PwrMtrSensorFrequencyType.Manual, frequency_MHz * 1e6);

        }

        /// <summary>
        /// Returns the measured power; no corrections are applied.
        /// </summary>
        /// <param name="power">The power.</param>
        /// <returns>The power</returns>
        private double GetCorrectedPower(double power)
        {
            return power;
        }

        /// <summary>
        /// Calibrates the power meter.
        /// </summary>
        /// <returns>True if the calibration completed, false on error</returns>
        public bool CalMeter()
        {
            try
            {
                // The calibration runs without a front-panel prompt. The result is whatever the
                // operation-complete query reports once the call returns.
                this.PowerMeter.Calibration.CalibratePowerMeter(this.Channel, DisplayUserPrompt.NoPrompt);
                return this.PowerMeter.PwrMtrSystem.OperationComplete;
            }
            catch
            {
                // Any exception during calibration or the completion query is turned into false,
                // so the caller cannot see why it failed.
                return false;
            }
        }

        /// <summary>
        /// Zeros the power meter.
        /// </summary>
        /// <returns>True if the zeroing completed, false on error</returns>
        public bool ZeroMeter()
        {
            try
            {
                // Zeroing follows the same pattern as calibration: no prompt, the completion query
                // decides the result, and exceptions become false.
                this.PowerMeter.Calibration.ZeroPowerMeter(this.Channel, DisplayUserPrompt.NoPrompt);
                return this.PowerMeter.PwrMtrSystem.OperationComplete;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets / Sets the power sensor trigger mode.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TriggerMode
        {
            get
            {
                return this.mTriggerMode;
            }
            set
            {
                this.mTriggerMode = value;
                try
                {
                    // An unrecognised mode string is stored but sends nothing to the meter.
                    // "WithDelay" only enables the trigger delay and leaves the
                    // continuous-initiate state as it was.
                    switch (this.mTriggerMode)
                    {
                        case "FreeRun":
                            this.PowerMeter.Triggering.InitiateContinousState(this.Channel, OnOff.On);
                            break;
                        case "Immediate":
                            this.PowerMeter.Triggering.InitiateContinousState(this.Channel, OnOff.Off);
                            this.PowerMeter.Triggering.SetTriggerImmediate(this.Channel);
                            break;
                        case "WithDelay":
                            this.PowerMeter.Triggering.SetTriggerDelayState(this.Channel, OnOff.On);
                            break;
                    }
                }
                catch
                {
                    // Any meter error while applying the mode is reported as an invalid mode, and
                    // the original exception is not kept.
                    throw new Exception(string.Format("Invalid trigger mode -> {0}", this.mTriggerMode));
                }
            }
        }

        /// <summary>
        /// Gets / Sets the power sensor display resolution.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int Resolution
        {
            get
            {
                return this.mResolution;
            }
            set
            {
                // Values above 4 are capped, so 7 is stored as 4. Zero or negative values are
                // stored as given but sent as three digits by the default branch.
                this.mResolution = Math.Min(4, value);
                // The meter is not in a Emir, so it can set resolution
                if (!this.ModelNumber.StartsWith("U", false, System.Globalization.CultureInfo.CurrentCulture))
                {
                    switch (this.mResolution)
                    {
                        case 1:
                            this.PowerMeter.Display.SetWindowResolution(this.Channel, PwrMtrDisplayResolution.OneDigitBeforeDecimal);
                            break;
                        case 2:
                            this.PowerMeter.Display.SetWindowResolution(this.Channel, PwrMtrDisplayResolution.TwoDigitBeforeDecimal);
                            break;
                        case 3:
                            this.PowerMeter.Display.SetWindowResolution(this.Channel, PwrMtrDisplayResolution.ThreeDigitBeforeDecimal);
                            break;
                        case 4:
                            this.PowerMeter.Display.SetWindowResolution(this.Channel, PwrMtrDisplayResolution.FourDigitBeforeDecimal);
                            break;
                        default:
                            this.PowerMeter.Display.SetWindowResolution(this.Channel, PwrMtrDisplayResolution.ThreeDigitBeforeDecimal);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets / Sets the power sensor reading rate.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int ReadingsPerSecond
        {
            get
            {
                return this.mReadingsPerSecond;
            }
            set
            {
                this.mReadingsPerSecond = value;
                // Only 40 and 200 have their own settings. Any other value, for example 100, is
                // stored as given while the meter is set to the 20 readings-per-second speed.
                switch (this.mReadingsPerSecond)
                {
                    case 40:
                        this.PowerMeter.ChannelSetup.SetChannelSpeed(this.Channel, PwrMtrChannelSpeed.PM40dBm);
                        break;
                    case 200:
                        this.PowerMeter.ChannelSetup.SetChannelSpeed(this.Channel, PwrMtrChannelSpeed.PM200dBm);
                        break;
                    default:
                        this.PowerMeter.ChannelSetup.SetChannelSpeed(this.Channel, PwrMtrChannelSpeed.PM20dBm);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets / Sets the power sensor averaging.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int NumAverages
        {
            get
            {
                return this.mNumAverages;
            }
            set
            {
                this.mNumAverages = value;
                // -1 is the marker for auto averaging and is never sent as a count. Any other
                // value, including 0, goes to the meter as an explicit count.
                if (this.mNumAverages == -1)
                    this.SetAveragingToAuto();
                else
                    try
                    {
                        PowerMeter.SimpleCommandSet.SetAveragingCount(this.Channel, mNumAverages);
                    }
                    catch
                    {
                        throw new Exception("could not set number of averages on power meter");
                    }
            }
        }

        /// <summary>
        /// Gets / Sets the power sensor measurement range.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string SensorRange
        {
            get
            {
                return mSensorRange;
            }
            set
            {
                mSensorRange = value;
                try
                {
                    // As with the trigger mode, a range string other than Auto, Low or High is
                    // stored without any command being sent.
                    switch (mSensorRange)
                    {
                        case "Auto":
                            this.PowerMeter.SensorSetup.SetAutoRangeState(this.Channel, OnOff.On);
                            break;
                        case "Low":
                            this.PowerMeter.SensorSetup.SetRange(this.Channel, PwrMtrSensorRange.LowRange);
                            break;
                        case "High":
                            this.PowerMeter.SensorSetup.SetRange(this.Channel, PwrMtrSensorRange.HighRange);
                            break;
                    }
                }
                catch
                {
                    throw new Exception("Could not set sensor range");
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double Frequency_MHz
        {
            get
            {
                return mFrequency_MHz;
            }
            set
            {
                // The field is updated before the meter call, so if the call throws, the getter
                // returns a frequency the meter never accepted.
                mFrequency_MHz = value;
                SetMeterFrequency(mFrequency_MHz);
            }
        }



        /// <summary>
        /// Sets the power sensor to its auto averaging mode.
        /// </summary>
        public void SetAveragingToAuto()
        {
            this.PowerMeter.ChannelSetup.SetAutoAveragingType(this.Channel, PwrMtrAutoAveraging.On);
        }

        /// <summary>
        /// Takes a measurement without making any changes
        /// and returns a single measured value
        /// </summary>
        /// <returns>
        /// The power meter power measured by the power sensor. 
        /// If there is an error, it returns 0.0
        /// </returns>
        public double ReadPower()
        {
            // The reading goes through GetCorrectedPower, which currently returns it unchanged.
            // Read, measure and fetch all share this path.
            double result = this.PowerMeter.MeasurementAcquisition.ReadExpectedPower(this.Channel);
            return GetCorrectedPower(result);
        }

        /// <summary>
        /// Executes the power sensors "MEASure" SCPI command.
        /// This command sets various parameters such as
        /// trigger, offset, average count, etc. factory preset conditions. 
        /// In addition, this command initiates a measurement.
        /// </summary>
        /// <returns>The power meter power measured by the power sensor. 
        /// If there is an error, it returns 0.0</returns>
        public double MeasPower()
        {
            double result = this.PowerMeter.MeasurementAcquisition.MeasureExpectedPower(this.Channel);
            return GetCorrectedPower(result);
        }

        /// <summary>
        /// Executes the power meters FETCh SCPI command
        /// which fetches measurements already done
        /// and returns the value with any corrections applied
        /// </summary>
        /// <returns>
        /// The power sensor power measured by the power Sensor. 
        /// If there is an error, it returns 0.0
        /// </returns>
        public double FetchPower()
        {
            double result = this.PowerMeter.MeasurementAcquisition.FetchExpectedPower(this.Channel);
            return GetCorrectedPower(result);
        }

        /// <summary>
        /// Queries and returns the firmware revision.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string FWRev
        {
            get
            {
                string rev = "0";
                string[] identity = this.PowerMeter.PwrMtrSystem.Identity.Split(new char[] { ',' });
                try
                {
                    // The firmware revision is the fourth comma-separated identity field. If there
                    // are fewer than four fields, the result stays "0".
                    rev = identity[3].Trim();
                }
                catch
                {
                }
                return rev;
            }
        }

        /// <summary>
        /// Gets / Sets the PowerMeter timeout value in msecs
        /// Range: 1000 msecs to 20000 msecs
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int TimeOut_ms
        {
            get
            {
                // The reply is narrowed to Int16, so a timeout above 32767 ms throws
                // OverflowException here. The documented range of up to 20000 ms fits.
                return Convert.ToInt16(this.PowerMeter.DeviceTimeOutmSec);
            }
            set
            {
                this.PowerMeter.DeviceTimeOutmSec = value;
            }
        }
        #endregion

        #region Error and Status Methods

        /// <summary>
        /// Clears (Zeros) the Status Byte Register
        /// </summary>
        public void ClearStatus()
        {
            this.PowerMeter.Status.ClearStatus();
        }

        /// <summary>
        /// Resets the PowerMeter
        /// </summary>
        public void Reset()
        {
            // The I/O interface is cleared before the system reset is sent.
            PowerMeter.DirectIOCommands.Clear();
            PowerMeter.PwrMtrSystem.Reset();
        }

        /// <summary>
        /// Gets the PowerMeter Error Status
        /// </summary>
        /// <returns>
        /// A formatted string with Error Number and Description
        /// </returns>
        public string GetError()
        {
            return this.PowerMeter.PwrMtrSystem.SystemErrorMessage;
        }

        /// <summary>
        /// Gets the error text of the power meter.
        /// </summary>
        /// <returns>
        /// A string that represents the error message of the power meter.
        /// </returns>
        public string GetErrorText()
        {
            return PowerMeter.PwrMtrSystem.SystemErrorMessage;
        }

        /// <summary>
        /// Gets the error number of the power meter.
        /// </summary>
        /// <returns>
        /// An integer value that represents the error number of the power meter.
        /// </returns>
        public int GetErrorNumber()
        {
            string data = GetError();
            int errorNumber = 0;
            try
            {
                // The error number is the text before the first comma, so "-100,Command error"
                // gives -100. Text that does not parse leaves the result at 0.
                errorNumber = Convert.ToInt32(data.Split(',')[0]);
            }
            catch
            {
            }
            return errorNumber;
        }

        /// <summary>
        /// Removes all the errors from the PowerMeter error queue
        /// </summary>
        public void ClearErrorQueue()
        {
            PowerMeter.PwrMtrSystem.ClearSystemErrorQueue();
        }

        /// <summary>
        /// Queries the current Power Meter to verify 
        /// whether an overlapped command has completed
        /// </summary>
        public bool OperationComplete()
        {
            return PowerMeter.PwrMtrSystem.OperationComplete;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Writes and reads a direct command (scpi) to the power meter
        /// </summary>
        ///<returns> The response of the power meter to the query </returns>
        private string QueryDevice(string command)
        {
            string result = "";
            PowerMeter.DirectIOCommands.WriteDevice(command);
            PowerMeter.DirectIOCommands.ReadDevice(ref result);
            return result;
        }
        #endregion

        /// <summary>
        /// Queries the sensor to determine whether it is a dual range power sensor
        /// </summary>
        public bool IsDualRange
        {
            // Dual range is decided by the same E-series check used for the serial number.
            get { return PowerMeter.SensorSetup.IsSensorESeries(Channel); }
        }
        /// <summary>
        /// Uses the Operation Complete command to determine when power meter is finished
        /// </summary>
        public bool OperationComplete(int Timeout_ms)
        {
            try
            {
                // The result is true whenever the OPC call returns without throwing, and false on
                // any exception.
                this.PowerMeter.SimpleCommandSet.OPC();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }




        #region Explicit IMeasurePower members
        void IMeasurePower.MeasurementPreset()
        {
            // A measurement preset is a full meter reset, so any trigger, range, averaging or
            // frequency settings applied earlier are lost on the meter. The cached property values
            // are kept.
            Reset();
        }

        void IMeasurePower.ExpectedRangeSet(double minPower, double maxPower, string frequencyUnits)
        {
            // not used by the EPM series power meters
        }

        void IMeasurePower.FrequencySet(double frequency, string frequencyUnits = "MHz")
        {
            // The value is scaled from its units to MHz; e.g. 2 GHz gives 2000 MHz.
            this.Frequency_MHz = FrequencyUnits.ToMHz(frequency, frequencyUnits);
        }

        double IMeasurePower.MeasurePower()
        {
            return this.MeasPower();
        }

        #endregion   
    }

}
