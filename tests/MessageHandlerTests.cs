/*
 * Tests drive an AVRCS wrapped in RecordedAvrcs, which collects its feedback strings. They run it
 * either against a Receiver on a free port or against a ScriptedPeer, which records each frame it
 * receives and writes raw bytes back. Feedback is checked as text such as "D 4=1" or "A 1=30". The
 * tests cover a command's round trip, queue order while the link is down, and frames split or
 * joined across socket reads. They also cover error answers ending a message, and three tries to a
 * peer that never answers before the next message goes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ReceiverStandIn;
using Xunit;

namespace Janus.Tests
{
    /// <summary>The message handler's rules, through AVRCS as the drivers use it.</summary>
    public class MessageHandlerTests
    {
        /// <summary>Runs a test with an AVRCS connected to a receiver stand-in on a port of its own.</summary>
        private static void WithReceiver(Action<Receiver, RecordedAvrcs> test)
        {
            // A port of its own keeps these tests off the fixed port 50000 the extension tests
            // use.
            int port = Wait.FreePort();
            Receiver receiver = new Receiver();
            receiver.Start(port);
            try
            {
                // The AVRCS is disposed inside the try, so it closes before the finally stops the
                // Receiver, and the Receiver is stopped even when the test throws.
                using (RecordedAvrcs avr = new RecordedAvrcs())
                {
                    avr.Avrcs.CreateTCPConnection("127.0.0.1", (ushort)port);
                    test(receiver, avr);
                }
            }
            finally
            {
                receiver.Stop();
            }
        }

        [Fact]
        public void CommandReachesTheReceiverAndItsStatusComesBackAsFeedback()
        {
            WithReceiver((receiver, avr) =>
            {
                avr.Avrcs.fnPower(1, "ZONE 1 ON");
                // The Receiver turns a zone on only for RC5 key 0x7B, so this shows the command
                // arrived as a well-formed RC5 frame.
                Wait.For(() => receiver.Zones[1].Power, what: "zone 1 on");
                // The Receiver sends power changes as change frames to every connection, so this
                // feedback comes from its status report, not from the echo of the command.
                Wait.For(() => avr.Has("D 4=1") && avr.Has("D 2=1"), what: "power feedback");
                Assert.Contains("S 2=CONNECTED", avr.Feedback);
            });
        }

        [Fact]
        public void QueuedMessagesWaitForTheLinkAndGoByPriority()
        {
            // Nothing listens on this port until the ScriptedPeer opens it, so everything queued
            // below waits for the link.
            int port = Wait.FreePort();
            using (RecordedAvrcs avr = new RecordedAvrcs())
            {
                // The first poll queues eight queries at priority 0; nothing listens yet.
                avr.Avrcs.CreateTCPConnection("127.0.0.1", (ushort)port);
                avr.Avrcs.SendHeartbeat();
                // Queued after the poll queries, yet expected to go out first, ahead of all of
                // them.
                avr.Avrcs.fnSetVolume(1, 10);
                using (ScriptedPeer peer = new ScriptedPeer(port))
                {
                    peer.Reply = Frames.Echo;
                    // Ten frames: the volume set plus the nine queries whose order is checked
                    // below.
                    Wait.For(() => peer.Count >= 10, what: "the queue to be sent");
                    byte[][] sent = peer.Frames.Take(10).ToArray();
                    // 0x21 is '!', then zone 1, command 0x0D (volume), data length 1, the value 10
                    // and the closing '\r' (0x0D).
                    Assert.Equal(new byte[] { 0x21, 0x01, 0x0D, 0x01, 10, 0x0D }, sent[0]);
                    // Each later frame as zone:command, in the order it reached the peer.
                    string order = string.Join(" ", sent.Skip(1).Select(f => f[1] + ":" + f[2].ToString("X2")));
                    Assert.Equal("1:1D 2:1D 1:0D 2:0D 1:0E 2:0E 1:00 2:00 1:25", order);
                }
            }
        }

        [Fact]
        public void FramesSplitOrJoinedAcrossReadsAreAllHandled()
        {
            using (ScriptedPeer peer = new ScriptedPeer())
            using (RecordedAvrcs avr = new RecordedAvrcs())
            {
                avr.Avrcs.CreateTCPConnection("127.0.0.1", (ushort)peer.Port);
                // Unsolicited: zone 1 on, muted, treble -3 dB (0x83, one byte on the wire), then
                // a source report split over two writes.
                byte[] joined = Frames.Reply(1, 0x00, 0, 1).Concat(Frames.Reply(1, 0x0E, 0, 0))
                    .Concat(Frames.Reply(1, 0x35, 0, 0x83)).ToArray();
                byte[] source = Frames.Reply(1, 0x1D, 0, 0x0E);
                // The first write holds three whole frames and the first three bytes of the source
                // report ('!', zone, command); the pause makes it likely the rest arrives in a
                // separate read, so the handler must keep the partial frame until it completes.
                peer.Write(joined.Concat(source.Take(3)).ToArray());
                System.Threading.Thread.Sleep(100);
                peer.Write(source.Skip(3).ToArray());

                Wait.For(() => avr.Has("D 4=1") && avr.Has("D 36=1") && avr.Has("S 4=NET"), what: "feedback of all four frames");
                // Treble -3 dB is sent as 0x83 and reported on a 0..24 scale where -12 dB is 0, so
                // -3 + 12 gives 9.
                Wait.For(() => avr.Has("A 4=9"), what: "treble at 9 of 24");
            }
        }

        [Fact]
        public void VirtualHeightIsReportedAsItsOwnMode()
        {
            using (ScriptedPeer peer = new ScriptedPeer())
            using (RecordedAvrcs avr = new RecordedAvrcs())
            {
                avr.Avrcs.CreateTCPConnection("127.0.0.1", (ushort)peer.Port);
                // The 2-channel and the multichannel decode-mode reports both carry code 0x0D, and
                // each table is expected to show it as value 10.
                peer.Write(Frames.Reply(1, 0x10, 0, 0x0D).Concat(Frames.Reply(1, 0x11, 0, 0x0D)).ToArray());
                Wait.For(() => avr.Has("A 11=10") && avr.Has("A 12=10"), what: "Dolby virtual height in both tables");
            }
        }

        [Fact]
        public void AnErrorAnswerEndsTheMessageWithoutFeedback()
        {
            WithReceiver((receiver, avr) =>
            {
                // The Receiver starts zone 1 at volume 30, so this feedback shows the first poll
                // was answered before the bad command goes in.
                Wait.For(() => avr.Has("A 1=30"), what: "the first volume poll");
                // Volume 100 is out of the receiver's range: it answers 0x85 with no data.
                avr.Avrcs.queueCommand(1, "\r", "\u0064", "BAD VOLUME");
                Stopwatch watch = Stopwatch.StartNew();
                avr.Avrcs.fnPower(1, "ZONE 1 ON");
                Wait.For(() => avr.Has("D 4=1"), what: "power feedback");
                // Power feedback within 2.5 s shows the error answer closed the bad message,
                // rather than the handler waiting for it to time out.
                Assert.True(watch.ElapsedMilliseconds < 2500, "the next message waited for a timeout");
                Assert.Equal(30, receiver.Zones[1].Volume);
                // An error answer must not count as a lost link.
                Assert.DoesNotContain("S 2=DISCONNECTED", avr.Feedback);
            });
        }

        [Fact]
        public void ASilentPeerGetsTheMessageThreeTimesThenTheNextOne()
        {
            using (ScriptedPeer peer = new ScriptedPeer())
            using (RecordedAvrcs avr = new RecordedAvrcs())
            {
                avr.Avrcs.CreateTCPConnection("127.0.0.1", (ushort)peer.Port);
                // The peer never answers, so the first query is sent, waited on and sent again.
                Wait.For(() => peer.Count >= 1, what: "the first query");
                Stopwatch watch = Stopwatch.StartNew();
                Wait.For(() => peer.Count >= 4, 12000, "the next query");
                // Three waits fall between the first frame and the fourth, so 8 to 10.5 s allows
                // roughly 3 s per try.
                Assert.InRange(watch.ElapsedMilliseconds, 8000, 10500);
                Assert.Equal(peer.Frames[0], peer.Frames[1]);
                Assert.Equal(peer.Frames[0], peer.Frames[2]);
                // The first three frames are the same message; the fourth is the next one in the
                // queue.
                Assert.NotEqual(peer.Frames[0], peer.Frames[3]);
            }
        }
    }
}
