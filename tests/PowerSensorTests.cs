/*
 * Checks PowerSensorWithEPM against a meter object primed with Answer, comparing what the sensor
 * returns with what it wrote. The cases cover the channel rule for one- and two-channel meters,
 * the exceptions for E- and U-series sensors, and how property values map to command values. They
 * also cover the IMeasurePower side, which takes frequencies in MHz unless a unit is given.
 */
using System.Linq;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class PowerSensorTests
    {
        /// <summary>
        /// An E4419B meter with an E-series sensor on channel 1.
        /// </summary>
        private static InstrumentStandIn Meter(string identity = "Agilent Technologies,E4419B,MY4123,A2.03.04", string sensor = "E9301A")
        {
            var meter = new InstrumentStandIn(identity);
            meter.Answer("SERV:SENS1:TYPE?", sensor);
            meter.Answer("SERV:SENS1:SNUM?", "MY41098765");
            // READ1?, MEAS1? and FETC1? get different answers so each method can be tied to its
            // own query.
            meter.Answer("READ1?", "-10.5");
            meter.Answer("MEAS1?", "-11.25");
            meter.Answer("FETC1?", "-12");
            meter.Answer("CAL1:ALL?", "0");
            return meter;
        }

        [Fact]
        public void ReadMeasureAndFetchGiveTheMetersAnswers()
        {
            var sensor = new PowerSensorWithEPM(Meter());

            Assert.Equal(-10.5, sensor.ReadPower());
            Assert.Equal(-11.25, sensor.MeasPower());
            Assert.Equal(-12, sensor.FetchPower());
        }

        [Fact]
        public void TheSensorModelIsAskedOnceAndItsSerialOnlyOfAnESeriesSensor()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);

            Assert.Equal("E9301A", sensor.ModelNumber);
            Assert.Equal("E9301A", sensor.ModelNumber);
            // The model is kept after the first query, so two reads of ModelNumber send the type
            // query only once; the answer primed under the short form serves the long-form query.
            Assert.Equal(1, meter.Written.Count(c => c == "SERVice:SENSor1:TYPE?"));
            Assert.Equal("MY41098765", sensor.SerialNumber);
            // An 8481A is not E-series, so NotESeries is returned in place of a serial.
            Assert.Equal("NotESeries", new PowerSensorWithEPM(Meter(sensor: "8481A")).SerialNumber);
        }

        [Theory]
        [InlineData("Agilent Technologies,E4419B,MY4123,A2.03.04", PwrMtrChannel.Channel2)]
        [InlineData("Agilent Technologies,U2001A,MY4123,A1.00", PwrMtrChannel.Channel1)]
        public void ChannelStaysChannel1OnAOneChannelMeter(string identity, PwrMtrChannel expected)
        {
            var sensor = new PowerSensorWithEPM(Meter(identity));

            sensor.Channel = PwrMtrChannel.Channel2;

            // The E4419B accepts channel 2, while the U2001A keeps channel 1.
            Assert.Equal(expected, sensor.Channel);
        }

        [Fact]
        public void ResolutionCapsAt4AndIsNotSentForAUSensor()
        {
            var meter = Meter();
            var uMeter = Meter(sensor: "U2001A");

            new PowerSensorWithEPM(meter).Resolution = 7;
            var uSensor = new PowerSensorWithEPM(uMeter) { Resolution = 2 };

            // 7 is capped to 4; with a U2001A sensor the property still holds 2, but nothing is
            // sent.
            Assert.Equal("4", meter.Setting("DISP:WIND1:RES"));
            Assert.Equal(2, uSensor.Resolution);
            Assert.Null(uMeter.Setting("DISP:WIND1:RES"));
        }

        [Theory]
        [InlineData(40, "40")]
        [InlineData(200, "200")]
        [InlineData(100, "20")]
        public void ReadingsPerSecondChooseTheSpeed(int readings, string speed)
        {
            var meter = Meter();

            new PowerSensorWithEPM(meter).ReadingsPerSecond = readings;

            Assert.Equal(speed, meter.Setting("SENS1:SPE"));
        }

        [Fact]
        public void MinusOneAveragesSelectsAutoAveragingAndOtherCountsAreSent()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);

            sensor.NumAverages = -1;
            Assert.Equal("1", meter.Setting("SENS1:AVER:COUN:AUTO"));
            // -1 turns auto averaging on and sends no count, while 16 is sent as the count.
            Assert.Null(meter.Setting("SENS1:AVER:COUN"));
            sensor.NumAverages = 16;
            Assert.Equal("16", meter.Setting("SENS1:AVER:COUN"));
        }

        [Fact]
        public void TriggerModesSendTheirCommands()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);

            sensor.TriggerMode = "FreeRun";
            Assert.Equal("INIT1:CONT ON", meter.Written.Last());
            sensor.TriggerMode = "Immediate";
            // Immediate turns continuous mode off before the single trigger, in that order.
            Assert.Equal(new[] { "INIT1:CONT OFF", "TRIG1:IMM" }, meter.Written.Skip(meter.Written.Count - 2));
            sensor.TriggerMode = "WithDelay";
            Assert.Equal("TRIG1:DEL:AUTO ON", meter.Written.Last());
        }

        [Fact]
        public void SensorRangesAndFrequencyAreSent()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);

            sensor.SensorRange = "Auto";
            Assert.Equal("1", meter.Setting("SENS1:POW:AC:RANG:AUTO"));
            sensor.SensorRange = "Low";
            // Low is sent as range 0 and High as 1; 50 MHz goes out as 50000000 Hz.
            Assert.Equal("0", meter.Setting("SENS1:POW:AC:RANG"));
            sensor.SensorRange = "High";
            Assert.Equal("1", meter.Setting("SENS1:POW:AC:RANG"));
            sensor.Frequency_MHz = 50;
            Assert.Equal("50000000", meter.Setting("SENS1:FREQ"));
        }

        [Fact]
        public void CalibrateAndZeroAreTrueOnSuccessAndFalseOnFailure()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);

            Assert.True(sensor.CalMeter());
            Assert.True(sensor.ZeroMeter());
            Assert.Contains("CAL1:ZERO:AUTO ONCE", meter.Written);
            meter.Answer("CAL1:ALL?", "1");
            // Calibration is true only while CAL1:ALL? answers 0; a reply of 1 makes it false.
            Assert.False(sensor.CalMeter());
            meter.Answer("*OPC?", "0");
            // Zeroing reports false once *OPC? answers 0.
            Assert.False(sensor.ZeroMeter());
        }

        [Fact]
        public void FirmwareRevisionIsTheFourthIdentityField()
        {
            Assert.Equal("A2.03.04", new PowerSensorWithEPM(Meter()).FWRev);
            // The firmware revision is the fourth comma-separated identity field; with only two
            // fields it is 0.
            Assert.Equal("0", new PowerSensorWithEPM(Meter("Agilent Technologies,E4419B")).FWRev);
        }

        [Fact]
        public void ErrorNumberIsTheNumberBeforeTheComma()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);

            meter.Answer("SYST:ERR?", "-100,\"Command error\"");
            Assert.Equal(-100, sensor.GetErrorNumber());
            meter.Answer("SYST:ERR?", "No error");
            // The number before the comma is returned, and a reply with no comma, such as No
            // error, gives 0.
            Assert.Equal(0, sensor.GetErrorNumber());
        }

        [Fact]
        public void AsAPowerMeterItResetsSetsMHzAndMeasures()
        {
            var meter = Meter();
            var sensor = new PowerSensorWithEPM(meter);
            IMeasurePower power = sensor;

            sensor.TimeOut_ms = 5000;
            power.MeasurementPreset();
            power.FrequencySet(1000);

            // TimeOut_ms set on the sensor reaches the meter object.
            Assert.Equal(5000, meter.TimeOut_ms);
            Assert.Contains("*RST", meter.Written);
            Assert.Equal("1000000000", meter.Setting("SENS1:FREQ"));
            // Without a unit the frequency is in MHz, so 1000 gives 1e9 Hz; with GHz, 2 gives 2e9
            // Hz.
            power.FrequencySet(2, "GHz");
            Assert.Equal("2000000000", meter.Setting("SENS1:FREQ"));
            // MeasurePower uses MEAS1?, whose answer is -11.25, not READ1? or FETC1?.
            Assert.Equal(-11.25, power.MeasurePower());
        }
    }
}
