// Small working replacement for the I/O interface of an instrument-driver library this repository
// does not have: a connection that takes SCPI text and gives back the instrument's replies.
namespace Agilent.Etms.Drivers.Interfaces
{
    /// <summary>
    /// Direct (SCPI) access to one instrument.
    /// </summary>
    public interface IDirectIO
    {
        void WriteDevice(string command);
        void ReadDevice(ref string reply);
        byte[] ReadBytes(int count);
        void Clear();
        /// <summary>
        /// The I/O timeout of the connection in milliseconds.
        /// </summary>
        int TimeOut_ms { get; set; }
    }
}
