using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Crestron.RAD.Drivers.AVReceivers;
using Crestron.SimplSharp;
using ReceiverStandIn;
using Xunit;

namespace Janus.Tests
{
    /// <summary>The AV receiver driver as the host loads it, against the receiver stand-in on port 50000.</summary>
    public class ReceiverDriverTests : IDisposable
    {
        private readonly Receiver _receiver = new Receiver();
        private readonly AvReceiver _driver = new AvReceiver();
        private readonly AAVReceiverProtocol _protocol;
        /// <summary>
        /// Every StateChanged event as a (name, value text) pair in arrival order; a concurrent
        /// queue because the handler can enqueue while the test thread is counting.
        /// </summary>
        private readonly ConcurrentQueue<KeyValuePair<string, string>> _events = new ConcurrentQueue<KeyValuePair<string, string>>();

        public ReceiverDriverTests()
        {
            _receiver.Start(50000);
            _driver.Initialize(new IPAddress("127.0.0.1"), 50000);
            _protocol = _driver.ReceiverProtocol;
            // Values are kept as text, so assertions compare strings such as "VolumeIs=50
            // MuteIsOn=False" for Volume or "75" for Bass.
            _protocol.StateChanged += (what, value) => _events.Enqueue(new KeyValuePair<string, string>(what, value.ToString()));
        }

        public void Dispose()
        {
            _driver.Dispose();
            _receiver.Stop();
        }

        private string State(string what)
        {
            // Returns null while a name has not been reported yet, which is what Ready waits on.
            lock (_protocol.State)
            {
                object value;
                return _protocol.State.TryGetValue(what, out value) ? value.ToString() : null;
            }
        }

        /// <summary>
        /// Counts exact (name, value) matches, so a test can require the same feedback to have been
        /// raised more than once.
        /// </summary>
        private int Count(string what, string value)
        {
            return _events.Count(e => e.Key == what && e.Value == value);
        }

        /// <summary>Waits for the first poll to be answered, so the driver knows the receiver's state.</summary>
        private void Ready()
        {
            Wait.For(() => State("Power") != null, what: "the first poll");
        }

        /// <summary>Lets the driver take in the status the receiver has just sent.</summary>
        private static void Settle()
        {
            Thread.Sleep(300);
        }

        private Zone Zone1 { get { return _receiver.Zones[1]; } }
        private Zone Zone2 { get { return _receiver.Zones[2]; } }

        [Fact]
        public void ConnectReportsTheLinkAndDisconnectAndReconnectFollow()
        {
            // Connected becomes "True" without an explicit connect call, so Initialize alone is
            // expected to open the link.
            Wait.For(() => State("Connected") == "True", what: "connected");
            _driver.Disconnect();
            Wait.For(() => State("Connected") == "False", what: "disconnected");
            _driver.Reconnect();
            Wait.For(() => State("Connected") == "True", what: "connected again");
            // A protocol disposed before Initialize has no link to close.
            new Janus.Crestron.Arcam.AVR10Series.AVR_Protocol(new TcpTransport(), 0x01, "127.0.0.1").Dispose();
        }

        [Fact]
        public void PowerOnAndOffReachTheReceiverAndComeBack()
        {
            Ready();
            _protocol.PowerOn();
            Wait.For(() => Zone1.Power && State("Power") == "ON", what: "power on");
            _protocol.PowerOff();
            Wait.For(() => !Zone1.Power && State("Power") == "OFF", what: "power off");
        }

        [Fact]
        public void VolumeSetUpAndDown()
        {
            Ready();
            _protocol.SetVolume(50);
            // The exact feedback text must have been raised at least twice, not just seen once.
            Wait.For(() => Zone1.Volume == 50 && Count("Volume", "VolumeIs=50 MuteIsOn=False") >= 2, what: "volume 50 and its feedback");
            _protocol.PressVolumeUp();
            Wait.For(() => Zone1.Volume == 51 && Count("Volume", "VolumeIs=51 MuteIsOn=False") >= 2, what: "volume 51 and its feedback");
            _protocol.PressVolumeDown();
            Wait.For(() => Zone1.Volume == 50, what: "volume 50 again");
        }

        [Fact]
        public void MuteOnOffAndToggle()
        {
            Ready();
            _protocol.MuteOn();
            Wait.For(() => Zone1.Mute && State("Volume").EndsWith("MuteIsOn=True"), what: "muted");
            _protocol.MuteOff();
            Wait.For(() => !Zone1.Mute && State("Volume").EndsWith("MuteIsOn=False"), what: "unmuted");
            // The pause lets the driver take in the unmuted status, so the toggle starts from
            // unmuted and is expected to end muted.
            Settle();
            _protocol.Mute();
            Wait.For(() => Zone1.Mute && State("Volume").EndsWith("MuteIsOn=True"), what: "muted by toggle");
        }

        [Fact]
        public void BassAndTrebleSetUpAndDown()
        {
            Ready();
            // The expected numbers fit a linear map of 0–100 onto −12…+12 dB: 75 is +6 dB; read
            // back, +7 dB is 19/24 of the range, 79.2, and the test expects "80", while +5 dB,
            // 70.8, is expected as "71".
            _protocol.SetBass(75);
            Wait.For(() => _receiver.Bass == 6 && State("Bass") == "75", what: "bass +6 dB");
            Settle();
            _protocol.BassUp(CommandAction.None);
            Wait.For(() => _receiver.Bass == 7 && State("Bass") == "80", what: "bass +7 dB");
            _protocol.SetTreble(75);
            Wait.For(() => _receiver.Treble == 6 && State("Treble") == "75", what: "treble +6 dB");
            Settle();
            _protocol.TrebleDown(CommandAction.None);
            Wait.For(() => _receiver.Treble == 5 && State("Treble") == "71", what: "treble +5 dB");
        }

        [Fact]
        public void VideoAndAudioInputOfZone1()
        {
            Ready();
            _protocol.PowerOn();
            Wait.For(() => State("Power") == "ON", what: "power on");
            // The pause of over a second after power on comes before the first input change, as it
            // does in the zone 2 test.
            Thread.Sleep(1100);
            _protocol.SetAudioInput(AudioConnections.Net);
            Wait.For(() => Zone1.Source == 0x0E && State("Input") == "Z1INET", what: "NET");
            _protocol.SetVideoInput(VideoConnections.BlueRay);
            Wait.For(() => Zone1.Source == 0x02 && State("Input") == "Z1IBD", what: "BD");
        }

        [Fact]
        public void Zone2PowerMuteVolumeAndInputs()
        {
            CommonCommandGroupType zone2 = CommonCommandGroupType.Zone2;
            AvrZone zone = _protocol.AvrZoneData.AvrZone[0];
            Ready();
            _protocol.OverrideZonePowerOn(zone2);
            Wait.For(() => Zone2.Power, what: "zone 2 on");
            _protocol.OverrideZoneMuteOn(zone2);
            Wait.For(() => Zone2.Mute && zone.IsMuted, what: "zone 2 muted");
            // The pause lets the muted status settle, so the toggle that follows is expected to
            // unmute.
            Settle();
            _protocol.OverrideZoneMute(zone2);
            Wait.For(() => !Zone2.Mute && !zone.IsMuted, what: "zone 2 unmuted by toggle");
            _protocol.OverrideZoneSetVolume(zone2, 40);
            Wait.For(() => Zone2.Volume == 40 && zone.VolumePercent == 40, what: "zone 2 volume 40");
            Settle();
            _protocol.OverrideZoneIncrementVolume(zone2);
            Wait.For(() => Zone2.Volume == 41 && zone.VolumePercent == 41, what: "zone 2 volume 41");
            Thread.Sleep(1100);
            _protocol.OverrideZoneSetAudioInputSource(zone2, AudioConnections.Dab);
            Wait.For(() => Zone2.Source == 0x0C && State("Input") == "Z2IDAB", what: "zone 2 DAB");
            _protocol.OverrideZoneSetVideoInputSource(zone2, VideoConnections.Sat);
            Wait.For(() => Zone2.Source == 0x04 && State("Input") == "Z2ISAT", what: "zone 2 SAT");
            // Zone 2 is on at this point, so the toggle is expected to switch it off.
            _protocol.OverrideZonePowerToggle(zone2);
            Wait.For(() => !Zone2.Power, what: "zone 2 off by toggle");
        }

        [Fact]
        public void SupportAttributeSwitchesDebugOutput()
        {
            // Logging is enabled throughout, so only the Support attribute decides whether the
            // "SetBass 50" log line appears; the two values passed differ in case as well as in on
            // and off.
            _protocol.EnableLogging = true;
            try
            {
                _protocol.SetUserAttribute("Support", "debug off");
                _protocol.SetBass(50);
                Assert.DoesNotContain(_events, e => e.Key == "Log" && e.Value.Contains("SetBass 50"));
                _protocol.SetUserAttribute("Support", "Debug on");
                _protocol.SetBass(50);
                Assert.Contains(_events, e => e.Key == "Log" && e.Value.Contains("SetBass 50"));
            }
            finally
            {
                // Runs even when an assertion fails, leaving debug output off.
                _protocol.SetUserAttribute("Support", "debug off");
            }
        }

        [Fact]
        public void MaxVolumeScalesTheVolumeSent()
        {
            _protocol.SetUserAttribute("Max Volume", "10");
            _protocol.SetVolume(50);
            // With the attribute at 10, half of full volume is expected to arrive as 45, half of
            // 90.
            Wait.For(() => Zone1.Volume == 45, what: "volume 45 of 90");
        }

        [Fact]
        public void ToneBelowZeroGoesAsMagnitudePlus128()
        {
            _protocol.SetBass(0);
            _protocol.SetTreble(25);
            Wait.For(() => _receiver.Bass == -12 && _receiver.Treble == -6, what: "bass -12 dB and treble -6 dB");
        }

        [Fact]
        public void InputFromStandbySwitchesTheZoneOnAndResendsTillTheReceiverReportsIt()
        {
            Ready();
            _protocol.SetVideoInput(VideoConnections.BlueRay);
            Wait.For(() => Zone1.Power && Zone1.Source == 0x02 && State("Input") == "Z1IBD", what: "zone 1 on with BD");
            Assert.True(Count("Input", "Z1ICD") >= 2, "the receiver first reported CD");
        }

        [Fact]
        public void OutOfRangeValuesSendNothing()
        {
            Ready();
            _protocol.SetVolume(200);
            _protocol.SetBass(150);
            _protocol.OverrideZoneSetVolume(CommonCommandGroupType.Zone2, 150);
            _protocol.SetTreble(75);
            Wait.For(() => _receiver.Treble == 6, what: "treble +6 dB");
            Assert.Equal(30, Zone1.Volume);
            Assert.Equal(0, _receiver.Bass);
            Assert.Equal(20, Zone2.Volume);
            Assert.DoesNotContain(_events, e => e.Key == "Bass");
        }
    }
}
