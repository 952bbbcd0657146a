// Stand-in for the receiver (a device, not rebuilt): listens on 127.0.0.1 (port 50000 by default), keeps
// its own state for zones 1 and 2 and answers the commands the drivers send, each answer computed from
// that state. Commands: '!' zone cmd len data '\r'; answers: '!' zone cmd answer len data '\r'.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ReceiverStandIn
{
    public class Zone
    {
        public bool Power;
        public int Volume;
        public bool Mute;
        /// <summary>Source code as the receiver reports it (zone 2: 0 follows zone 1).</summary>
        public byte Source;
        /// <summary>A zone just switched on takes a moment to start and ignores source keys till then.</summary>
        public DateTime ReadyAt;
    }

    public class Receiver
    {
        private const byte STATUS = 0x00;
        private const byte UNKNOWN_COMMAND = 0x83;
        private const byte BAD_DATA = 0x85;
        private const byte QUERY = 0xF0;
        private static readonly TimeSpan START_TIME = TimeSpan.FromMilliseconds(1000);

        /// <summary>Index 1 is zone 1, index 2 zone 2.</summary>
        public readonly Zone[] Zones = { null, new Zone { Volume = 30, Source = 0x01 }, new Zone { Volume = 20, Source = 0x00 } };
        /// <summary>Tone in dB, -12..12.</summary>
        public int Bass;
        public int Treble;
        /// <summary>Decode mode codes for 2-channel and for multichannel input.</summary>
        public byte StereoMode = 0x01;
        public byte MultiChannelMode = 0x02;

        private static readonly Dictionary<byte, byte> ZONE1_SOURCE_KEYS = new Dictionary<byte, byte> {
            { (byte)'c', 0x08 }, { (byte)'^', 0x03 }, { (byte)'b', 0x02 }, { (byte)'z', 0x12 }, { (byte)'v', 0x01 },
            { (byte)'H', 0x0C }, { 0x1C, 0x0B }, { (byte)'a', 0x11 }, { (byte)'\\', 0x0E }, { (byte)'`', 0x05 },
            { 0x1B, 0x04 }, { (byte)'d', 0x10 }, { (byte)'}', 0x06 }, { (byte)':', 0x09 } };
        private static readonly Dictionary<byte, byte> ZONE2_SOURCE_KEYS = new Dictionary<byte, byte> {
            { 0x0D, 0x08 }, { 0x09, 0x03 }, { 0x07, 0x02 }, { 0x16, 0x12 }, { 0x06, 0x01 }, { 0x10, 0x0C },
            { 0x0E, 0x0B }, { 0x0B, 0x11 }, { 0x13, 0x0E }, { 0x0F, 0x05 }, { 0x14, 0x04 }, { 0x08, 0x10 }, { 0x17, 0x06 } };
        private static readonly Dictionary<byte, byte> DECODE_MODE_KEYS = new Dictionary<byte, byte> {
            { (byte)'k', 0x01 }, { (byte)'j', 0x02 }, { (byte)'n', 0x04 }, { (byte)'o', 0x07 }, { (byte)'p', 0x08 },
            { (byte)'E', 0x09 }, { (byte)'q', 0x0A }, { (byte)'r', 0x0B }, { (byte)'s', 0x0C }, { (byte)'g', 0x0E },
            { (byte)'G', 0x0F }, { (byte)'h', 0x10 } };
        /// <summary>Sources whose audio is 2-channel: CD, AUX, FM, DAB, NET, BLUETOOTH.</summary>
        private static readonly HashSet<byte> STEREO_SOURCES = new HashSet<byte> { 0x01, 0x08, 0x0B, 0x0C, 0x0E, 0x12 };

        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public static void Main(string[] args)
        {
            int port = (args.Length > 0) ? int.Parse(args[0]) : 50000;
            new Receiver().Start(port);
            Console.WriteLine("Receiver stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // Stop came between two accepts.
            }
        }

        private void Serve(TcpClient client)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[1024];
            try
            {
                NetworkStream stream = client.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        pending.Add(buffer[i]);
                    }
                    int start;
                    while ((start = pending.IndexOf((byte)'!')) >= 0 && pending.Count >= start + 5 && pending.Count >= start + 5 + pending[start + 3])
                    {
                        int length = pending[start + 3];
                        byte[] data = pending.GetRange(start + 4, length).ToArray();
                        byte zone = pending[start + 1];
                        byte command = pending[start + 2];
                        pending.RemoveRange(0, start + 5 + length);
                        Handle(client, zone, command, data);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (_clients)
            {
                _clients.Remove(client);
            }
            client.Close();
        }

        /// <summary>
        /// Answers one command. A command that changes the state is answered to every connection,
        /// so both drivers follow it; a query only to the one that asked.
        /// </summary>
        private void Handle(TcpClient client, byte zone, byte command, byte[] data)
        {
            List<byte[]> changes = new List<byte[]>();
            byte[] answer;
            lock (this)
            {
                Zone z = (zone == 2) ? Zones[2] : Zones[1];
                bool query = data.Length == 1 && data[0] == QUERY;
                switch (command)
                {
                    case 0x00:
                        answer = Status(zone, command, (byte)(z.Power ? 1 : 0));
                        break;
                    case 0x08:
                        answer = (data.Length == 2) ? Frame(zone, command, STATUS, data) : Frame(zone, command, BAD_DATA);
                        if (data.Length == 2)
                        {
                            Rc5(data[0], data[1], changes);
                        }
                        break;
                    case 0x0D:
                        if (!query && (data.Length != 1 || data[0] > 99))
                        {
                            answer = Frame(zone, command, BAD_DATA);
                            break;
                        }
                        if (!query)
                        {
                            z.Volume = data[0];
                            changes.Add(Status(zone, command, data[0]));
                        }
                        answer = Status(zone, command, (byte)z.Volume);
                        break;
                    case 0x0E:
                        answer = Status(zone, command, (byte)(z.Mute ? 0 : 1));
                        break;
                    case 0x10:
                        answer = Status(zone, command, StereoMode);
                        break;
                    case 0x11:
                        answer = Status(zone, command, MultiChannelMode);
                        break;
                    case 0x1D:
                        answer = Status(zone, command, z.Source);
                        break;
                    case 0x25:
                        answer = Status(zone, command, 0x00);
                        break;
                    case 0x35:
                    case 0x36:
                        answer = Tone(zone, command, data, changes);
                        break;
                    case 0x43:
                        answer = AudioFormat(zone);
                        break;
                    default:
                        answer = Frame(zone, command, UNKNOWN_COMMAND);
                        break;
                }
            }
            if (changes.Count == 0)
            {
                Send(client, answer);
                return;
            }
            TcpClient[] all;
            lock (_clients)
            {
                all = _clients.ToArray();
            }
            foreach (TcpClient each in all)
            {
                if (each == client)
                {
                    Send(each, answer);
                }
                foreach (byte[] change in changes)
                {
                    if (each != client || change[2] != command)
                    {
                        Send(each, change);
                    }
                }
            }
        }

        /// <summary>Tone 0..12 dB goes as 0..12 on the wire, -1..-12 dB as 0x81..0x8C.</summary>
        private byte[] Tone(byte zone, byte command, byte[] data, List<byte[]> changes)
        {
            if (data.Length != 1 || (data[0] != QUERY && (data[0] & 0x7F) > 12))
            {
                return Frame(zone, command, BAD_DATA);
            }
            if (data[0] != QUERY)
            {
                int db = (data[0] & 0x80) != 0 ? -(data[0] & 0x7F) : data[0];
                if (command == 0x35)
                {
                    Treble = db;
                }
                else
                {
                    Bass = db;
                }
                changes.Add(Status(zone, command, data[0]));
            }
            int level = (command == 0x35) ? Treble : Bass;
            return Status(zone, command, (byte)(level < 0 ? 0x80 - level : level));
        }

        /// <summary>Acts on an RC5 key: system 0x10 is zone 1, 0x17 zone 2.</summary>
        private void Rc5(byte system, byte key, List<byte[]> changes)
        {
            byte zone = (byte)((system == 0x17 || (system == 0x10 && key == 0x14)) ? 2 : 1);
            Zone z = Zones[zone];
            byte source;
            if (key == 0x7B || key == 0x7C)
            {
                if (key == 0x7B && !z.Power)
                {
                    z.ReadyAt = DateTime.UtcNow + START_TIME;
                }
                z.Power = key == 0x7B;
                changes.Add(Status(zone, 0x00, (byte)(z.Power ? 1 : 0)));
            }
            else if ((zone == 1 && (key == 0x1A || key == 'x')) || (zone == 2 && (key == 0x04 || key == 0x05)))
            {
                z.Mute = key == 0x1A || key == 0x04;
                changes.Add(Status(zone, 0x0E, (byte)(z.Mute ? 0 : 1)));
            }
            else if (!z.Power || DateTime.UtcNow < z.ReadyAt)
            {
                return;
            }
            else if (zone == 2 && system == 0x10)
            {
                z.Source = 0x00;
                changes.Add(Status(zone, 0x1D, z.Source));
            }
            else if ((zone == 1 ? ZONE1_SOURCE_KEYS : ZONE2_SOURCE_KEYS).TryGetValue(key, out source))
            {
                z.Source = source;
                changes.Add(Status(zone, 0x1D, source));
                if (zone == 1)
                {
                    changes.Add(AudioFormat(zone));
                }
            }
            else if (zone == 1 && DECODE_MODE_KEYS.TryGetValue(key, out source))
            {
                if (STEREO_SOURCES.Contains(z.Source))
                {
                    StereoMode = source;
                }
                else
                {
                    MultiChannelMode = source;
                }
            }
        }

        /// <summary>Incoming audio: PCM, 2/0 for a 2-channel source on zone 1, else 3/2.1.</summary>
        private byte[] AudioFormat(byte zone)
        {
            return Frame(zone, 0x43, STATUS, 0x00, (byte)(STEREO_SOURCES.Contains(Zones[1].Source) ? 0x02 : 0x14));
        }

        private static byte[] Status(byte zone, byte command, byte value)
        {
            return Frame(zone, command, STATUS, new byte[] { value });
        }

        private static byte[] Frame(byte zone, byte command, byte answer, params byte[] data)
        {
            byte[] frame = new byte[6 + data.Length];
            frame[0] = (byte)'!';
            frame[1] = zone;
            frame[2] = command;
            frame[3] = answer;
            frame[4] = (byte)data.Length;
            data.CopyTo(frame, 5);
            frame[frame.Length - 1] = (byte)'\r';
            return frame;
        }

        private static void Send(TcpClient client, byte[] frame)
        {
            try
            {
                client.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
            }
        }
    }
}
