// Stand-in for a bench instrument. The instruments are devices and are not rebuilt here: this plain
// IDirectIO serves for each of them, answering SCPI queries from what it was last sent and from the
// answers its caller gives it, and keeping every command written so a test can check it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.Drivers
{
    public class InstrumentStandIn : IDirectIO
    {
        private List<KeyValuePair<string, string>> mSettings = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, Func<byte[]>>> mAnswers = new List<KeyValuePair<string, Func<byte[]>>>();
        private byte[] mPending;

        /// <summary>
        /// Made with its *IDN? answer; *OPC? answers 1 and SYST:ERR? no error until told otherwise.
        /// </summary>
        public InstrumentStandIn(string identity)
        {
            Answer("*IDN?", identity);
            Answer("*OPC?", "1");
            Answer("SYST:ERR?", "+0,\"No error\"");
            TimeOut_ms = 2000;
        }

        /// <summary>
        /// Every command written, in order.
        /// </summary>
        public List<string> Written { get; } = new List<string>();

        /// <summary>
        /// The reading an instrument that talks when read gives with no reply pending.
        /// </summary>
        public Func<string> TalkOnly { get; set; }

        public int TimeOut_ms { get; set; }

        public string Options
        {
            set { Answer("*OPT?", value); }
        }

        public void Answer(string header, string text)
        {
            Answer(header, () => text);
        }

        public void Answer(string header, Func<string> text)
        {
            AnswerWith(header, () => Encoding.Latin1.GetBytes(text()));
        }

        public void Answer(string header, byte[] block)
        {
            AnswerWith(header, () => block);
        }

        private void AnswerWith(string header, Func<byte[]> reply)
        {
            mAnswers.RemoveAll(a => Matches(a.Key, header));
            mAnswers.Add(new KeyValuePair<string, Func<byte[]>>(header, reply));
        }

        /// <summary>
        /// What was last written to the header, as a query of it answers; null when nothing was.
        /// </summary>
        public string Setting(string header)
        {
            KeyValuePair<string, string> setting = mSettings.Find(s => Matches(s.Key, header));
            return setting.Key == null ? null : Reply(setting.Value);
        }

        public void WriteDevice(string command)
        {
            Written.Add(command);
            string header = command.Trim().Split(' ')[0];
            if (header.EndsWith("?"))
            {
                string setting = Setting(header);
                Func<byte[]> answer = mAnswers.Find(a => Matches(a.Key, header)).Value;
                mPending = setting != null ? Encoding.Latin1.GetBytes(setting) : answer == null ? null : answer();
            }
            else if (Matches(header, "*RST"))
            {
                mSettings.Clear();
            }
            else
            {
                mSettings.RemoveAll(s => Matches(s.Key, header));
                mSettings.Add(new KeyValuePair<string, string>(header, command.Trim().Substring(header.Length).Trim()));
            }
        }

        public void ReadDevice(ref string reply)
        {
            if (mPending == null && TalkOnly != null)
            {
                reply = TalkOnly();
                return;
            }
            reply = Encoding.Latin1.GetString(ReadBytes(int.MaxValue));
        }

        public byte[] ReadBytes(int count)
        {
            if (mPending == null)
                throw new TimeoutException("No reply within " + TimeOut_ms + " ms");
            byte[] read = mPending.Take(count).ToArray();
            mPending = mPending.Length > count ? mPending.Skip(count).ToArray() : null;
            return read;
        }

        public void Clear()
        {
            mPending = null;
        }

        /// <summary>
        /// A written value as a query gives it back: ON and OFF as 1 and 0, a number with a unit
        /// in hertz or seconds (other units dropped), anything else as written.
        /// </summary>
        private static string Reply(string value)
        {
            string upper = value.ToUpperInvariant();
            if (upper == "ON" || upper == "OFF")
                return upper == "ON" ? "1" : "0";
            Match number = Regex.Match(upper, @"^([-+]?(?:\d+\.?\d*|\.\d+)(?:E[-+]?\d+)?)\s*([A-Z]*)$");
            if (!number.Success)
                return value;
            double scale;
            switch (number.Groups[2].Value)
            {
                case "GHZ": scale = 1e9; break;
                case "MHZ": scale = 1e6; break;
                case "KHZ": scale = 1e3; break;
                case "MS": scale = 1e-3; break;
                case "US": scale = 1e-6; break;
                case "NS": scale = 1e-9; break;
                default: scale = 1; break;
            }
            return (double.Parse(number.Groups[1].Value, CultureInfo.InvariantCulture) * scale).ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Headers match without regard to case or a leading colon, node by node, a node matching
        /// when one spelling begins with the other and their numeric suffixes are the same.
        /// </summary>
        private static bool Matches(string first, string second)
        {
            string[] a = Nodes(first), b = Nodes(second);
            return a.Length == b.Length && a.Zip(b, NodeMatches).All(m => m);
        }

        private static string[] Nodes(string header)
        {
            return header.Trim().TrimStart(':').TrimEnd('?').ToUpperInvariant().Split(':');
        }

        private static bool NodeMatches(string first, string second)
        {
            string a = first.TrimEnd("0123456789".ToCharArray()), b = second.TrimEnd("0123456789".ToCharArray());
            return first.Substring(a.Length) == second.Substring(b.Length) && (a.StartsWith(b) || b.StartsWith(a));
        }
    }
}
