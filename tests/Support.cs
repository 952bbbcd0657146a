/*
 * Shared test helpers, with parallel test execution switched off for the assembly. Wait polls a
 * condition every 20 ms and fails the test after a timeout; it can also find a free loopback port.
 * RecordedAvrcs turns an AVRCS's digital, analog and string feedback callbacks into a queue of
 * text entries. ScriptedPeer is a one-connection loopback server: it splits incoming bytes into
 * command frames, records each one and writes back whatever its Reply function returns. Frames
 * builds reply frames in the matching layout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Janus.Crestron.Arcam.AVR10Series;
using Xunit;

// The drivers always use port 50000, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Janus.Tests
{
    internal static class Wait
    {
        public static void For(Func<bool> condition, int timeoutMs = 8000, string what = "condition")
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                // The condition is checked before the deadline, so one that already holds returns
                // at once, even with a zero timeout.
                Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the caller
            // can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>An AVRCS with every feedback callback recorded as "D join=value", "A join=value" or "S join=text".</summary>
    internal sealed class RecordedAvrcs : IDisposable
    {
        public readonly AVRCS Avrcs = new AVRCS();
        public readonly ConcurrentQueue<string> Feedback = new ConcurrentQueue<string>();

        public RecordedAvrcs(int limitPoll = 1)
        {
            Avrcs.limitPoll = limitPoll;
            Avrcs.DigitalOutCallbackFn = (join, value) => Feedback.Enqueue("D " + join + "=" + value);
            Avrcs.AnalogOutCallbackFn = (join, value) => Feedback.Enqueue("A " + join + "=" + value);
            Avrcs.StrOutCallbackFn = (join, text) => Feedback.Enqueue("S " + join + "=" + text);
            // String-array feedback is discarded, so it never appears in Feedback.
            Avrcs.StrOutArrayCallbackFn = (join, index, text) => { };
        }

        public bool Has(string entry)
        {
            // Exact text match against the queued entries, for example "D 5=True".
            return Feedback.Contains(entry);
        }

        public void Dispose()
        {
            Avrcs.Dispose();
        }
    }

    /// <summary>
    /// A scripted peer on a port of its own: records every frame the driver sends and writes back what
    /// Reply returns for it (nothing when null).
    /// </summary>
    internal sealed class ScriptedPeer : IDisposable
    {
        public readonly List<byte[]> Frames = new List<byte[]>();
        /// <summary>
        /// The default reply of null means frames are recorded but never answered.
        /// </summary>
        public Func<byte[], byte[]> Reply = frame => null;
        public readonly int Port;
        private readonly TcpListener _listener;
        private TcpClient _client;

        public ScriptedPeer(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            // With port 0 the real port is known only after Start, so tests read it from Port.
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // A background thread, so a peer that never gets a connection does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Count
        {
            // Serve adds to Frames on its own thread, so reads take the same lock.
            get { lock (Frames) { return Frames.Count; } }
        }

        public void Write(byte[] bytes)
        {
            // Writing has to wait until Serve has accepted the driver's connection and set
            // _client.
            Wait.For(() => _client != null, what: "the driver to connect");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private void Serve()
        {
            try
            {
                // Only the first connection is accepted; the loop ends when a read returns 0.
                _client = _listener.AcceptTcpClient();
                NetworkStream stream = _client.GetStream();
                List<byte> pending = new List<byte>();
                byte[] buffer = new byte[1024];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(count));
                    // A command frame is '!' zone cmd len data '\r'.
                    while (pending.Count >= 5 && pending.Count >= 5 + pending[3])
                    {
                        // The length byte at index 3 fixes the frame size: a frame with 2 data
                        // bytes is 7 bytes long. The inner loop takes every complete frame from
                        // one read and keeps a partial one pending.
                        byte[] frame = pending.Take(5 + pending[3]).ToArray();
                        pending.RemoveRange(0, frame.Length);
                        lock (Frames)
                        {
                            Frames.Add(frame);
                        }
                        // Reply runs on the server thread, once per frame, in arrival order.
                        byte[] reply = Reply(frame);
                        if (reply != null)
                        {
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            if (_client != null)
            {
                _client.Close();
            }
        }
    }

    internal static class Frames
    {
        /// <summary>A reply '!' zone cmd answer len data '\r'.</summary>
        public static byte[] Reply(byte zone, byte command, byte answer, params byte[] data)
        {
            // The data length is written as a single byte after the answer byte, so this layout
            // has one more header byte than a command frame.
            return new byte[] { (byte)'!', zone, command, answer, (byte)data.Length }.Concat(data).Concat(new byte[] { (byte)'\r' }).ToArray();
        }

        /// <summary>The status reply that echoes a command frame's zone, code and data.</summary>
        public static byte[] Echo(byte[] command)
        {
            // Copies the zone, command code and data bytes from a command and sets the answer byte
            // to 0x00: the frame '!' 01 0D 01 2D '\r' gives '!' 01 0D 00 01 2D '\r'.
            return Reply(command[1], command[2], 0x00, command.Skip(4).Take(command[3]).ToArray());
        }
    }
}
