/*
 * Wraps another instrument so that a set number of reads throw TimeoutException before the queued
 * reply is returned. Every other call, including ReadBytes, goes straight through to the wrapped
 * instrument.
 */
using System;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    /// <summary>
    /// An instrument whose next reads time out, as many as Timeouts says, before its reply comes.
    /// </summary>
    internal class SlowReply : IDirectIO
    {
        public SlowReply(InstrumentStandIn instrument) { Instrument = instrument; }
        public InstrumentStandIn Instrument { get; }
        /// <summary>
        /// Each ReadDevice call while this is above zero uses up one timeout. Setting it again
        /// re-arms the failures for the next read.
        /// </summary>
        public int Timeouts { get; set; }
        public void WriteDevice(string command) { Instrument.WriteDevice(command); }
        public void ReadDevice(ref string reply)
        {
            if (Timeouts > 0)
            {
                Timeouts--;
                // Throwing before the inner read leaves the instrument's reply unread, so a later
                // ReadDevice still receives it.
                throw new TimeoutException("No reply within " + TimeOut_ms + " ms");
            }
            Instrument.ReadDevice(ref reply);
        }
        public byte[] ReadBytes(int count) { return Instrument.ReadBytes(count); }
        public void Clear() { Instrument.Clear(); }
        public int TimeOut_ms { get { return Instrument.TimeOut_ms; } set { Instrument.TimeOut_ms = value; } }
    }
}
