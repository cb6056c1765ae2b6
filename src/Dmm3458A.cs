/*
 * Controls a digital multimeter by writing text commands through an IDirectIO channel. Preset
 * sends a fixed setup sequence, the setters send an integration-time command or select AC or DC
 * voltage, and MeasureInput reads one reply and converts it to a number. MeasureInput writes
 * nothing before it reads, so it takes whatever reply the device returns next.
 */
using System;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers
{
    public class Dmm3458A : IDigitalMultiMeter
    {
        private IDirectIO mDirectIO;
        /// <summary>
        /// Holds the last mode the setter accepted; it is only written, never read back here.
        /// </summary>
        private string mDmmMeasureMode;

        public Dmm3458A(IDirectIO directIO)
        {
            mDirectIO = directIO;
        }

        protected IDirectIO DirectIO
        {
            get { return mDirectIO; }
        }

        public void Preset()
        {
            DirectIO.WriteDevice("PRESET NORM");
            DirectIO.WriteDevice("END ON");
            DirectIO.WriteDevice("ARANGE ON");
            DirectIO.WriteDevice("TARM AUTO");
            DirectIO.WriteDevice("TRIG SYN");
            DirectIO.WriteDevice("NRDGS 1,AUTO");
        }
        public int PowerLineCycles { set { DirectIO.WriteDevice("NPLC " + value); } }

        public string DmmMeasureMode
        {
            set
            {
                // Only "ACV" and "DCV" are accepted. Any other value throws before anything is
                // written, so the device and mMeasureMode keep the previous mode.
                switch (value)
                {
                    case "ACV":
                        DirectIO.WriteDevice(value);
                        mDmmMeasureMode = value;
                        break;
                    case "DCV":
                        DirectIO.WriteDevice(value);
                        mDmmMeasureMode = value;
                        break;
                    default:
                        throw new Exception("No case programmed for " + value + " in Dmm3458AIImplement.");
                }
            }
        }

        public double MeasureInput{
            get
            {
                string reply = "";
                DirectIO.ReadDevice(ref reply);
                return Convert.ToDouble(reply);
           }
        }
    }
}
