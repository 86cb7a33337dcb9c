/*
 * Talks to Ellador devices over a serial port or a TCP socket with a line-based ASCII protocol in
 * which the device echoes each command and then appends its reply. A constructor opens the link
 * and confirms the device type with a "?&" query; the serial constructor also probes ports and
 * baud rates. WriteAndRead carries out every exchange and leaves the received text in FullReply,
 * which Reply, SendCommand and the Read* helpers then interpret. CompletesWith counts CRs and
 * brackets to decide when a reply is whole, and the serial path copies recent traffic into a
 * 32-character ring buffer that RecentInput reads. All exchanges on one instance share the same
 * per-exchange fields, so they must not overlap.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace ComPorts
{
    /// <summary>
    /// Carries a ComPortExceptionErrorCodes value; ErrorMessage looks up its text by the code's
    /// numeric value, so the enum's order must match the order of the message array below.
    /// </summary>
    [Serializable()]
    public class ComPortException : System.Exception
    {
        /// <summary>
        /// Indexed by (int)ErrorCode: eight entries, so only codes 0 to 7 have text, and any other
        /// value makes ErrorMessage throw IndexOutOfRangeException.
        /// </summary>
        string[] ComPortExceptionErrorMessages =
        {
            "COMPort Lock Release Wait TimeOut",
            "Query Failed",
            "Read Failed",
            "Write Failed",
            "Unknown XRayStatus Returned",
            "Command Rejected",
            "WaitForNoReply Timeout",
            "Communication Lost",
        };

        public ComPortExceptionErrorCodes ErrorCode;

        public string ErrorMessage
        {
            get
            {
                string r = ComPortExceptionErrorMessages[(int)ErrorCode];
                return r;
            }
        }

        public ComPortException(ComPortExceptionErrorCodes ErrorCode) : base()
        {
            this.ErrorCode = ErrorCode;
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // This reads ErrorMessage, so a code outside the message array also makes
            // serialization throw here, before the base data is written.
            info.AddValue("Text", ErrorMessage);

            base.GetObjectData(info, context);
        }
    }


    /// <summary>
    /// One instance owns one open link, which is either the serial port (port non-null) or the TCP
    /// client and stream (port null); every method that checks port uses that null test to choose
    /// the path.
    /// </summary>
    public class ComPort
    {
        public bool PortOpen;
        public string Name;
        /// <summary>
        /// Holds everything received in the last WriteAndRead, including the echoed command and its
        /// CR terminators; it is cleared at the start of each call.
        /// </summary>
        public string FullReply;
        /// <summary>
        /// Set only by GetDeviceType; it stays DEVICE_NONE and DeviceBuild stays 0 when the query
        /// fails or the reply has fewer than four fields.
        /// </summary>
        public MeltaNor.ElladorDeviceType DeviceFound;
        public int DeviceBuild;
        /// <summary>
        /// Set true only by the serial constructor on a device match; Accelerate, EnterApplication
        /// and EnterBootstrap change the baud rate only when it is true.
        /// </summary>
        public bool IsRS232;            
        /// <summary>
        /// Per-exchange state that WriteAndRead writes and that CompletesWith and
        /// CheckReplyMatchesSend read.
        /// </summary>
        protected string Send;
        protected bool ReplyOK;
        protected string Chunk;
        /// <summary>
        /// These count the ')' and the CRs still expected; a reply is complete when both reach
        /// zero.
        /// </summary>
        protected int BracketCount;
        protected int CRCount;

        protected System.IO.Ports.SerialPort port;

        /// <summary>
        /// Indexes are masked with this value, so InputBuffer keeps only the last 32 characters
        /// written to it.
        /// </summary>
        protected const int INPUTBUFFERMASK = 0x1F;
        protected char[] InputBuffer;
        /// <summary>
        /// Only ever incremented; the slot is InputPointer &amp; INPUTBUFFERMASK.
        /// </summary>
        protected int InputPointer;

        protected System.Net.Sockets.TcpClient ClientSocket;
        protected System.Net.Sockets.NetworkStream ServerStream;

        protected System.Diagnostics.Stopwatch Timer;
        /// <summary>
        /// Receive buffer for the TCP path; each read fills at most INSTREAM_LENGTH - 1 bytes.
        /// </summary>
        protected byte[] InStream;
        protected const int INSTREAM_LENGTH = 60;


        /// <summary>
        /// Strips the echo and the final CR: for Send "?b\r" (3 chars) and FullReply "?b,115200\r"
        /// (10 chars), Substring(2, 7) gives ",115200".
        /// </summary>
        public string Reply
        {
            get
            {
                return FullReply.Substring(Send.Length - 1, FullReply.Length - Send.Length);
            }
        }

        public int Baud
        {
            get { return port.BaudRate; }
        }

        public void ExtCheckIU32(uint address, uint data)
        {
            // For unit tests only, which don't inherit from this.
        }
        public void ExtCheckIU16(uint address, ushort data)
        {
            // For unit tests only, which don't inherit from this.
        }
        public void ExtCheckIU8(uint address, byte data)
        {
            // For unit tests only, which don't inherit from this.
        }

        /// <summary>
        /// Both constructors call this. The serial one calls it after configuring the port but
        /// before probing, because the probe's WriteAndRead needs Timer and AddToInputBuffer needs
        /// InputBuffer.
        /// </summary>
        protected void CommonConstructor()
        {
            InputBuffer = new char[INPUTBUFFERMASK + 1];
            Timer = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Sends "?&amp;\r" and splits the whole FullReply on commas, echo included, so field 1 is
        /// the type and field 2 the build; for example, "?&amp;,7,12,0\r" gives type value 7 and
        /// build 12.
        /// </summary>
        public MeltaNor.ElladorDeviceType GetDeviceType()
        {
            // This only moves the ring-buffer write position back to slot 0; the old characters
            // stay until they are overwritten.
            InputPointer = 0;       // Clear the buffer before we query the device type
            DeviceFound = MeltaNor.ElladorDeviceType.DEVICE_NONE;
            DeviceBuild = 0;

            if(WriteAndRead("?&\r", 1000))
            {
                string [] s = FullReply.Split(new char[]{','});
                if( s.Length >= 4)
                {
                    // A field that fails to parse leaves the reset value in place, so a partly
                    // garbled reply can set one of the two values without the other.
                    if (Int32.TryParse(s[1], out int parsedInt))
                        DeviceFound = (MeltaNor.ElladorDeviceType)parsedInt;

                    if (Int32.TryParse(s[2], out parsedInt))
                        DeviceBuild = parsedInt;
                }
            }

            return DeviceFound;
        }

        /// <summary>
        /// Always sends a fresh query, so it also refreshes DeviceFound and DeviceBuild as a side
        /// effect.
        /// </summary>
        public bool CheckForDeviceType(MeltaNor.ElladorDeviceType deviceCode)
        {
            MeltaNor.ElladorDeviceType actualDevice = GetDeviceType();

            // DEVICE_NONE acts as a wildcard that accepts GENBD, MP1 or the bootloader; any other
            // value must match exactly.
            if (deviceCode == MeltaNor.ElladorDeviceType.DEVICE_NONE)
            {
                switch (actualDevice)
                {
                    case MeltaNor.ElladorDeviceType.DEVICE_GENBD:
                    case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                    case MeltaNor.ElladorDeviceType.DEVICE_BOOTLOADER: 
                        return true;
                }

                return false;
            }

            return (actualDevice == deviceCode);
        }

        /// <summary>
        /// Connects at once, and TcpClient.Connect throws if the host cannot be reached. Name and
        /// IsRS232 are set only when the device type matches.
        /// </summary>
        public ComPort(MeltaNor.ElladorDeviceType deviceCode, string address, int portId)
        {
            CommonConstructor();

            ClientSocket = new System.Net.Sockets.TcpClient();
            ClientSocket.Connect(address, portId);
            ServerStream = ClientSocket.GetStream();
            InStream = new Byte[INSTREAM_LENGTH];
            port = null;
            // Set true before the check and never cleared, so a connection to the wrong device
            // type still reports PortOpen with Name left unset.
            PortOpen = true;
            if (CheckForDeviceType(deviceCode))
            {
                Name = "IP " + address + String.Format(" port {0}", portId);
                IsRS232 = false;
            }
        }

        /// <summary>
        /// Tries every baud rate in ascending order, and at each rate every candidate port, so all
        /// ports are tried at 9600 before any at 19200. The first port whose device matches is left
        /// open and ends the search; if none matches, PortOpen stays false and the port is closed.
        /// </summary>
        public ComPort(MeltaNor.ElladorDeviceType deviceCode, int portId)
        {
            int [] baudRates = { 9600, 19200, 38400, 57600, 115200 };
            port = new SerialPort();
            port.BaudRate = 9600;
            port.NewLine = "\r";

            port.DataBits = 8;
            port.StopBits = StopBits.One;
            port.Parity = Parity.None;

            CommonConstructor();

            // if portId > 0 search that port only. Else, go through all
            string [] allPorts = { String.Format("COM{0}", portId) };

            // portId 0 searches all ports the system reports; any other value tries only the
            // single name "COM" followed by that number.
            if (portId == 0)
                allPorts = SerialPort.GetPortNames();

            PortOpen = false;
            for (int i = 0; i < baudRates.Length; i++)
            {
                port.BaudRate = baudRates[i];
                foreach (string p in allPorts)
                {
                    // Any failure here, such as a port that is missing or busy, is swallowed so
                    // the search moves on to the next combination.
                    try
                    {
                        port.PortName = p;
                        port.Open();

                        if (port.IsOpen)
                        {
                            if (InputBuffer == null)
                                InputBuffer = new char[32];

                            if (CheckForDeviceType(deviceCode))
                            {
                                PortOpen = true;
                                Name = p;
                                IsRS232 = true;
                                port.NewLine = "\r";
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing
                    }
                    // Closing a port that did not match lets the next iteration reopen it or
                    // switch to another name.
                    if(port.IsOpen)
                    {
                        port.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The command goes out at the current rate before the host side switches. The port is
        /// reopened at the new rate, and any failure of SendCommand is ignored. This is for serial
        /// links only, since port is null on TCP.
        /// </summary>
        public void SetBaudRate(int r)
        {
            SendCommand(String.Format("!b{0}\r", r), 1000);
            port.Close();
            port.BaudRate = r;
            port.Open();
        }

        /// <summary>
        /// Asks the device for its rate with "?b" and moves to that rate, capped by the MAX_BAUD
        /// profile value (9600 is passed as the default). For example, a device reply of 115200
        /// with MAX_BAUD 38400 switches to 38400.
        /// </summary>
        public void Accelerate()            // Only speed up RS232 units
        {
            if (IsRS232)                    // If not RS232 and we call this it will fail.
            {
                if (WriteAndRead("?b\r", 1000))
                {
                    // A reply containing '(' leaves the rate unchanged.
                    if (!FullReply.Contains("("))
                    {
                        string[] s = Reply.Split(new char[] { ',' });
                        int baud = Convert.ToInt32(s[1]);
                        int max = ZenraZo.ElladorProfile.GetElladorProfileInt("MAX_BAUD", 9600);
                        if (baud > max)
                            baud = max;
                        SetBaudRate(baud);
                        // Repeats the query at the new rate to confirm that the device still
                        // answers, and throws if it does not.
                        if (!WriteAndRead("?b\r", 1000))
                            throw new System.Exception(String.Format("Failed to set baud rate to {0}", baud));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the whole reply equals the sent text, meaning the device echoed
        /// the command and added nothing else.
        /// </summary>
        public bool SendCommand(string s, int msTimeout = 1000)
        {
            if (WriteAndRead(s, msTimeout))
                if (FullReply == s)
                    return true;

            return false;
        }

        /// <summary>
        /// Ignores whether WriteAndRead succeeded and returns true only for the exact reply "1\r".
        /// </summary>
        public bool SendSRecord(string s, int msTimeout = 1000)
        {
            WriteAndRead(s, msTimeout);
            if (FullReply == "1\r")
                return true;

            return false;
        }

        /// <summary>
        /// Sends each character as its own command, so "s888c1e" becomes "!s\r", "!8\r" and so on;
        /// the result of each command is discarded.
        /// </summary>
        public void SendStringOfSingleCharCommands(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                SendCommand("!" + s[i] + "\r");
            }
        }

        /// <summary>
        /// This can only lower ReplyOK, and ReplyOK does not affect the value WriteAndRead returns.
        /// </summary>
        protected void CheckReplyMatchesSend()
        {
            if (ReplyOK)
            {
                if (Send[Send.Length - 1] != '\r')
                    ReplyOK = false;
                else if (!FullReply.StartsWith(Send.Substring(0, Send.Length - 1)))
                    ReplyOK = false;
            }
        }

        /// <summary>
        /// Example: for send "?&amp;\r", CRCount starts at 1, and the reply "?&amp;,7,12,0\r" has
        /// one CR, so both counts reach zero and the reply is complete. The counts carry across
        /// chunks of one exchange, so they can fall below zero if extra CRs arrive.
        /// </summary>
        protected bool CompletesWith(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                switch (s[i])
                {
                    case '\r':
                        --CRCount;
                        break;

                    case '(':
                        ++BracketCount;
                        // Each '(' means one more bracketed block, and each block is expected to
                        // end with its own CR.
                        ++CRCount; // Suffix \r to '('
                        break;

                    case ')':
                        --BracketCount;
                        break;
                }
            }

            if ((BracketCount == 0) && (CRCount == 0))
            {
                CheckReplyMatchesSend();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Discards stale input, writes the command and then reads until CompletesWith reports a
        /// whole reply or msTimeout runs out. It returns false on a timeout or on any exception,
        /// and FullReply keeps whatever was received.
        /// </summary>
        public bool WriteAndRead(string send, int msTimeout = 1000)
        {
            int elapsed = 0;
            FullReply = "";
            ReplyOK = true;
            Send = send;

            try
            {

            // The counters are reset only for a non-empty send; an empty send keeps counting from
            // where the previous exchange stopped.
            if (send.Length > 0)
            {
                BracketCount = 0;
                CRCount = (send[send.Length - 1] == '\r') ? 1 : 0;
            }

            if (port != null) // PC COM Port
            {
                // Keeps discarding until no bytes arrive during a 50 ms pause, so a late reply to
                // an earlier command is not read as this one.
                while (port.BytesToRead > 0)
                {
                    port.DiscardInBuffer();
                    System.Threading.Thread.Sleep(50);
                }

                if (send.Length > 0)
                {
                    port.Write(send);
                }

                // The timer starts after the write, so msTimeout limits only the wait for the
                // reply.
                Timer.Restart();

                port.ReadTimeout = msTimeout;

                try
                {
                    // ReadLine strips NewLine ("\r"), so the CR is added back for the counting and
                    // echo checks.
                    FullReply = port.ReadLine() + "\r";
                }
                catch
                {
                    ReplyOK = false;
                    return false;
                }

                AddToInputBuffer(FullReply);

                if (CompletesWith(FullReply))
                    return true;

                elapsed = (int)Timer.ElapsedMilliseconds;

                while (elapsed < msTimeout)
                {
                    // Only the time left is allowed for the next line; for example, with 1000 ms
                    // total and 300 ms elapsed, the next read may wait 700 ms.
                    port.ReadTimeout = msTimeout - elapsed;

                    try
                    {
                        Chunk = port.ReadLine() + "\r";
                    }
                    catch (Exception)
                    {
                        // Takes up any partial line left in the buffer; it goes into Chunk but not
                        // into FullReply.
                        Chunk = port.ReadExisting();
                        ReplyOK = false;
                        return false;
                    }

                    AddToInputBuffer(Chunk);
                    FullReply += Chunk;

                    if (CompletesWith(Chunk))
                        return true;

                    elapsed = (int)Timer.ElapsedMilliseconds;
                }
            }
            else
            {
                // The TCP path never calls AddToInputBuffer, so RecentInput shows only serial
                // traffic.
                byte[] b = System.Text.Encoding.ASCII.GetBytes(send);
                ServerStream.Write(b, 0, b.Length);
                ServerStream.Flush();

                Timer.Restart();
                elapsed = (int)Timer.ElapsedMilliseconds;

                while (elapsed < msTimeout)
                {
                ServerStream.ReadTimeout = msTimeout - elapsed;

                // Blocks for up to ReadTimeout and returns 0 once the remote side has closed,
                // after which the loop only sleeps until the time runs out.
                int n = ServerStream.Read(InStream, 0, INSTREAM_LENGTH - 1);
                FullReply += System.Text.Encoding.ASCII.GetString(InStream, 0, n);

                // Completion is tested only when a read ends in CR, and the whole accumulated
                // reply is passed to CompletesWith.
                if (n != 0 && InStream[ n - 1 ] == 0x0D) // Assume IP units don't recieve on more than one line
                    if (CompletesWith(FullReply))
                        return true;

                System.Threading.Thread.Sleep(10);
                    elapsed = (int)Timer.ElapsedMilliseconds;
                }
            }
            }
            catch (Exception)
            {
            // This also catches the IOException that NetworkStream.Read throws on its read
            // timeout.
            return false;
            }

            // Reached when the time runs out before the reply is complete.
            return false;        // Reply timeout
        }

        /// <summary>
        /// Appends the text and then '^' as a separator. For example, "ok\r" written at pointer 30
        /// fills slots 30, 31, 0 and 1 with 'o', 'k', CR and '^', and leaves the pointer at 34.
        /// </summary>
        protected void AddToInputBuffer(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                InputBuffer[InputPointer++ & INPUTBUFFERMASK] = s[i];
            }
            InputBuffer[InputPointer++ & INPUTBUFFERMASK] = '^';
        }

        // s: What you are looking at(to match or not)
        // r: The regex pattern(including \r)
        public virtual bool FoundCharsOf(string s, string r)
        {
            // Walks s and r together and returns true when every character of s matches the next
            // one in r; r may be longer, so an empty s always matches and an s longer than r never
            // does.
            int rPtr = 0;
            int rLength = r.Length;

            for (int sPtr = 0; sPtr < s.Length; sPtr++)
            {
                if (rPtr >= rLength)
                    return false;

                char next = r[rPtr++];

                if (s[sPtr] != next)
                {
                    // A mismatch is allowed only where r has ')' directly followed by CR; both
                    // pattern characters are used up for that single character of s.
                    if (next == ')')
                    {
                        if (rPtr >= rLength)
                            return false;
                        if (r[rPtr++] != 0x0D)
                            return false;
                    }
                    else
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rotates the ring so that the oldest slot comes first; when the masked pointer is 0, the
        /// buffer is already in that order.
        /// </summary>
        public string RecentInput()
        {
            string s = new string(InputBuffer);
            int p = InputPointer & INPUTBUFFERMASK;
            if (p == 0) return s;

            else return s.Substring(p) + s.Substring(0, p - 1);
        }

        public static string[] GetAllPortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Closes whichever link this instance owns and marks it closed; for TCP, both the stream
        /// and the socket are closed.
        /// </summary>
        public void Close()
        {
            if (port != null)
            {
                if (port.IsOpen)
                {
                    port.Close();
                }
            }
            else
            {
                ServerStream.Close();
                ClientSocket.Close();
            }
            PortOpen = false;
        }

        public uint ReadGlobalIU32(uint a)
        {
            string s = String.Format("?@LG{0:X}\r", a);
            if (!WriteAndRead(s, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return Convert.ToUInt32(Reply.Substring(1), 16);
        }
        public ushort ReadGlobalIU8(uint a)
        {
            string s = String.Format("?@G{0:X}\r", a);
            if (!WriteAndRead(s, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            // 8-bit reads are masked to the low byte but returned as ushort.
            return (ushort)(Convert.ToInt32(Reply.Substring(1), 16) & 0xFF);
        }
        public ushort ReadGlobalIU16(uint a)
        {
            string s = String.Format("?@WG{0:X}\r", a);
            if (!WriteAndRead(s, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return (Convert.ToUInt16(Reply.Substring(1), 16));
        }
        public uint ReadLocalIU32(uint a)
        {
            string s = String.Format("?@L{0:X}\r", a);
            if (!WriteAndRead(s, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return Convert.ToUInt32(Reply.Substring(1), 16);
        }
        public uint ReadByName(string s)
        {
            // The name is sent after "#" in place of a hex address.
            string t = String.Format("?@#" + s + "\r");
            if (!WriteAndRead(t, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return Convert.ToUInt32(Reply.Substring(1), 16);
        }
        public uint ReadByOffset(string s)
        {
            // The caller's text is sent directly after "?@", with no width or scope prefix added.
            string t = String.Format("?@" + s + "\r");
            if (!WriteAndRead(t, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return Convert.ToUInt32(Reply.Substring(1), 16);
        }
        public ushort ReadLocalIU8(uint a)
        {
            string s = String.Format("?@{0:X}\r", a);
            if (!WriteAndRead(s, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return (ushort)(Convert.ToInt32(Reply.Substring(1), 16) & 0xFF);
        }
        public ushort ReadLocalIU16(uint a)
        {
            string s = String.Format("?@W{0:X}\r", a);
            if (!WriteAndRead(s, 1000))
            {
                throw new System.Exception("Ellador Device read failed");
            }
            return (Convert.ToUInt16(Reply.Substring(1), 16));
        }

        /// <summary>
        /// Does nothing for GENBD or MP1, throws for any type other than the bootloader, and
        /// otherwise restarts into the application and checks that it came up.
        /// </summary>
        public void EnterApplication()
        {
            switch (DeviceFound)
            {
                case MeltaNor.ElladorDeviceType.DEVICE_GENBD:
                case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                    return;
                case MeltaNor.ElladorDeviceType.DEVICE_BOOTLOADER:
                    break;
                default:
                    throw new System.Exception("No way to enter Application");
            }

            // The reply is not checked; the 3 s wait gives the device time to restart before it is
            // queried again.
            SendCommand("!*R\r", 1000);
            System.Threading.Thread.Sleep(3000);
            // Puts the host back at 9600, the first rate the serial constructor probes, without
            // reopening the port.
            if (IsRS232) port.BaudRate = 9600;

            // The new query must report GENBD or MP1, or the method throws.
            switch (GetDeviceType())
            {
                case MeltaNor.ElladorDeviceType.DEVICE_GENBD:
                case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                    return;
            }
            throw new System.Exception("Unable to enter Application");
        }

        /// <summary>
        /// Sends a type-specific request followed by a common reset, then confirms that the
        /// bootloader answers. It returns early if the device is already in the bootloader and
        /// throws for unknown types.
        /// </summary>
        public void EnterBootstrap()
        {
            string s = "";
            switch (DeviceFound)
            {
                case MeltaNor.ElladorDeviceType.DEVICE_GENBD:
                    // Enter calibrate mode, by making a request to calibrate, and turning off the receiver
                    SendCommand("!P888,1\r", 1000);
                    // s is used only in the error message below.
                    s = "HRSI";
                    break;
                case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                    SendCommand("!r1\r", 1000);               // Stop MP1 operation
                    SendStringOfSingleCharCommands("s888c1e"); // Trigger MP1 eeram invalid
                    s = "MP1";
                    break;
                case MeltaNor.ElladorDeviceType.DEVICE_BOOTLOADER:
                    return;
                default:
                    throw new System.Exception("No way to enter bootstrap");
            }
            // The two waits total 2 s, and the host rate drops to 9600 between them, before the
            // bootloader query.
            SendCommand("!Z\r", 1000);         // Reset common
            System.Threading.Thread.Sleep(1500);
            if (IsRS232) port.BaudRate = 9600;
            System.Threading.Thread.Sleep(500);

            if (!CheckForDeviceType(MeltaNor.ElladorDeviceType.DEVICE_BOOTLOADER))
            {
                throw new System.Exception("Can't enter Bootstrap from " + s + " code");
            }
        }
    }
}
