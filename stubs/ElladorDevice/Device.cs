// A stand-in for an Ellador X-ray generator board, not the board itself: it answers the Ellador logging client on
// 127.0.0.1 over TCP, as the client's Ethernet mode expects (shared/PROTOCOL.md), from the state in a plain text
// data file (device.txt beside this file says its form), so that the client's device jobs run without a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ElladorDevice
{
    public class Log
    {
        public int Number;
        public char Id;
        public int Entries;
        public int First;
        public uint Fields;
        public int ExtraWords;
        public List<ushort[]> Records = new List<ushort[]>();   // oldest first, held in slots First, First + 1, ...
    }

    public class Device
    {
        const int BOOTLOADER = 9;
        const string Base64Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz@#";

        int Type;
        int Build;
        int Baud = 9600;
        int MaxBaud = 9600;
        bool InBootloader;
        bool ResetToBootloader;
        ushort[] RememberedRecord;
        int RememberedExtraWords;
        readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
        readonly List<Log> Logs = new List<Log>();
        readonly object Lock = new object();

        public Device(string dataFile)
        {
            Log log = null;
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#"))
                    continue;
                if (w[0].StartsWith("?"))
                    Replies[w[0]] = w.Length > 1 ? w[1] : "";
                else if (w[0] == "device")
                {
                    Type = int.Parse(w[1]);
                    Build = int.Parse(w[2]);
                }
                else if (w[0] == "baud")
                {
                    Baud = int.Parse(w[1]);
                    MaxBaud = int.Parse(w[2]);
                }
                else if (w[0] == "log")
                {
                    log = new Log { Number = int.Parse(w[1]), Id = w[2][0], Entries = int.Parse(w[3]), First = int.Parse(w[4]), Fields = (uint)Word(w[5]) };
                    if ((log.Fields & 1) != 0)
                        log.ExtraWords = int.Parse(w[6]);
                    Logs.Add(log);
                }
                else
                    log.Records.Add(Array.ConvertAll(w, Word));
            }
        }

        // A record word: a number (0x for hex), a date yyyy-mm-dd or a time hh:mm:ss in the DOS style of the logs
        static ushort Word(string s)
        {
            string[] date = s.Split('-');
            if (date.Length == 3)
                return (ushort)(((int.Parse(date[0]) - 2000) << 9) | (int.Parse(date[1]) << 5) | int.Parse(date[2]));
            string[] time = s.Split(':');
            if (time.Length == 3)
                return (ushort)((int.Parse(time[0]) << 11) | (int.Parse(time[1]) << 5) | (int.Parse(time[2]) / 2));
            return s.StartsWith("0x") ? Convert.ToUInt16(s.Substring(2), 16) : ushort.Parse(s);
        }

        static string Base64(ushort n)
        {
            string s = "";
            do
            {
                s = Base64Digits[n & 63] + s;
                n >>= 6;
            } while (n != 0);
            return s;
        }

        /// <summary>
        /// The reply to one command, sent without its \r
        /// </summary>
        public string Answer(string command)
        {
            lock (Lock)
            {
                if (command.StartsWith("!"))
                {
                    Obey(command);
                    return command + "\r";
                }
                string values = Query(command);
                return values == null ? command + "(\rUnknown)\r" : command + values + "\r";
            }
        }

        void Obey(string command)
        {
            if (command.StartsWith("!b"))
                Baud = int.Parse(command.Substring(2));
            else if (command == "!P888,1" || command == "!r1")   // GENBD calibrate request, MP1 stop: reset into the bootloader
                ResetToBootloader = true;
            else if (command == "!Z")
            {
                InBootloader = ResetToBootloader;
                ResetToBootloader = false;
            }
            else if (command == "!*R")
                InBootloader = false;
        }

        // What follows the echo of a query, or null for a query that is refused
        string Query(string q)
        {
            if (q == "?&")
            {
                uint bitmap = 0;
                foreach (Log l in Logs)
                    bitmap |= 1u << (l.Number - 1);
                return InBootloader ? string.Format(",{0},{1},0", BOOTLOADER, Build) : string.Format(",{0},{1},{2}", Type, Build, bitmap);
            }
            if (InBootloader)
                return null;
            if (q.StartsWith("?&") && char.IsDigit(q[2]))
                return Chunk(q.Substring(2).Split(','));
            if (q.StartsWith("?&"))
            {
                Log log = Logs.Find(l => l.Id == q[2]);
                if (log == null)
                    return null;
                if (q.Length == 3)
                    return string.Format(",{0},{1},{2},{3}", log.Entries, log.First, log.Records.Count, log.Fields)
                        + ((log.Fields & 1) != 0 ? "," + log.ExtraWords : "");
                return SlotHeader(log, int.Parse(q.Substring(3)));
            }
            DateTime now = DateTime.Now;
            switch (q)
            {
                case "?P909":
                    return string.Format(",{0},{1},{2}", now.Year, now.Month, now.Day);
                case "?P908":
                    return string.Format(",{0},{1},{2}", now.Hour, now.Minute, now.Second);
                case "?b":
                    return string.Format("{0},{1}", Baud, MaxBaud);
            }
            string values;
            if (!Replies.TryGetValue(q, out values))
                return null;
            return q.Length == 2 ? values : "," + values;   // no comma after a single letter query
        }

        // The header words of the record in a slot, which the device then remembers for Chunk
        string SlotHeader(Log log, int slot)
        {
            int k = (slot - log.First + log.Entries) % log.Entries;
            if (slot >= log.Entries || k >= log.Records.Count)
                return null;
            RememberedRecord = log.Records[k];
            RememberedExtraWords = log.ExtraWords;
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < RememberedRecord.Length - log.ExtraWords; i++)
                s.Append(',').Append(Base64(RememberedRecord[i]));
            return s.ToString();
        }

        // Extra words offset .. offset + n - 1 of the remembered record
        string Chunk(string[] a)
        {
            int offset = int.Parse(a[0]);
            int n = int.Parse(a[1]);
            if (RememberedRecord == null || offset + n > RememberedExtraWords)
                return null;
            StringBuilder s = new StringBuilder();
            int header = RememberedRecord.Length - RememberedExtraWords;
            for (int i = 0; i < n; i++)
                s.Append(',').Append(Base64(RememberedRecord[header + offset + i]));
            return s.ToString();
        }

        /// <summary>
        /// Answers on 127.0.0.1 at the port, 0 for a free one, from a thread of its own; returns the port
        /// </summary>
        public int Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StringBuilder command = new StringBuilder();
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (b != '\r')
                        {
                            command.Append((char)b);
                            continue;
                        }
                        byte[] reply = Encoding.ASCII.GetBytes(Answer(command.ToString()));
                        stream.Write(reply, 0, reply.Length);   // each reply in one write
                        command.Clear();
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
        }
    }
}
