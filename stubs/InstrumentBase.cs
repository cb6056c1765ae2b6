// Small working replacement for the instrument base classes of an instrument-driver library this
// repository does not have: SCPI writes, reads and queries over the caller's IDirectIO.
using System;
using System.Globalization;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.Etms.Drivers
{
    /// <summary>
    /// Holds the connection to one instrument.
    /// </summary>
    public class StandAloneVisaInstrumentBase
    {
        private IDirectIO mDirectIO;

        public StandAloneVisaInstrumentBase(IDirectIO directIO)
        {
            mDirectIO = directIO;
        }

        public IDirectIO DirectIO
        {
            get { return mDirectIO; }
        }
    }

    /// <summary>
    /// SCPI instrument: replies are parsed with the invariant culture.
    /// </summary>
    public class InstrumentBase : StandAloneVisaInstrumentBase
    {
        protected CommonLib mCommonLib = new CommonLib();
        private string mModelNumber;

        public InstrumentBase(IDirectIO directIO)
            : base(directIO)
        {
        }

        public void WriteDevice(string command)
        {
            DirectIO.WriteDevice(command);
        }

        public string ReadDevice()
        {
            string reply = "";
            DirectIO.ReadDevice(ref reply);
            return reply;
        }

        public string QueryDevice(string query)
        {
            WriteDevice(query);
            return ReadDevice();
        }

        public void QueryDevice(string query, out int value)
        {
            value = int.Parse(QueryDevice(query).Trim(), CultureInfo.InvariantCulture);
        }

        public void QueryDevice(string query, out double value)
        {
            value = double.Parse(QueryDevice(query).Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws when the instrument's error queue holds an error (a non-zero error number).
        /// </summary>
        public void IOErrorCheck()
        {
            string error = QueryDevice("SYST:ERR?");
            if (int.Parse(error.Split(',')[0].Trim(), CultureInfo.InvariantCulture) != 0)
                throw new Exception("Instrument error: " + error);
        }

        public virtual void Reset()
        {
            WriteDevice("*RST");
        }

        public virtual bool OperationComplete()
        {
            return OperationComplete(TimeOut_ms);
        }

        public virtual bool OperationComplete(int timeout_ms)
        {
            return QueryDevice("*OPC?").Trim() == "1";
        }

        /// <summary>
        /// The model field (the second) of the instrument's identity, asked once.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                if (mModelNumber == null)
                    mModelNumber = QueryDevice("*IDN?").Split(',')[1].Trim();
                return mModelNumber;
            }
        }

        public string Options
        {
            get { return QueryDevice("*OPT?"); }
        }

        public int TimeOut_ms
        {
            get { return DirectIO.TimeOut_ms; }
            set { DirectIO.TimeOut_ms = value; }
        }
    }
}
