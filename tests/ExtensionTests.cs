/*
 * Each test runs against a Receiver listening on port 50000 with zone 1 already powered, and a
 * fresh AVRExtension connected to it. It reads what the host would see through the extension's
 * Properties dictionary, under the keys surroundButtonSource, surroundButtonsLabel and titlestate.
 * xUnit builds a new instance for every test, so the constructor and Dispose bracket each one.
 * Because the port is fixed, one test's receiver must be stopped before the next test starts its
 * own. Every Committed event appends the current label to a queue, which keeps the full history of
 * labels for later checks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Drivers.AVReceivers;
using Crestron.SimplSharp;
using ReceiverStandIn;
using Xunit;

namespace Janus.Tests
{
    /// <summary>The surround-mode extension as the host loads it, against the receiver stand-in on port 50000.</summary>
    public class ExtensionTests : IDisposable
    {
        /// <summary>
        /// Names expected while zone 1 plays a 2-channel source; the Receiver starts zone 1 on
        /// source 0x01, which is in its STEREO_SOURCES set, so this is the first table the list
        /// should show.
        /// </summary>
        private static readonly string[] STEREO_TABLE = { "Stereo", "Dolby Surround", "Neo:6 Cinema", "Neo:6 Music",
            "5/7 Channel Stereo", "DTS Neural:X", "DTS Virtual:X", "Auro-Matic 3D" };
        /// <summary>
        /// Names expected once zone 1 switches to a source outside STEREO_SOURCES, for which the
        /// Receiver reports 3/2.1 audio instead of 2/0.
        /// </summary>
        private static readonly string[] MULTI_CHANNEL_TABLE = { "Stereo", "Multi-Channel", "Dolby Surround", "DTS Neural:X",
            "DTS Virtual:X", "Auro Native", "Auro-2D" };

        private readonly Receiver _receiver = new Receiver();
        private readonly AVRExtension _extension = new AVRExtension();
        private readonly ConcurrentQueue<string> _labels = new ConcurrentQueue<string>();

        public ExtensionTests()
        {
            _receiver.Start(50000);
            // Power is set straight on the zone, so ReadyAt keeps its default and the Receiver
            // acts on source and decode-mode keys at once instead of waiting out its one-second
            // start; it is set before Initialize so the extension's first poll already finds zone
            // 1 on.
            _receiver.Zones[1].Power = true;
            // The handler runs on each commit, so _labels records every label in order, including
            // ones later replaced.
            _extension.Committed += () => _labels.Enqueue(Label());
            _extension.Initialize(new IPAddress("127.0.0.1"), 50000);
        }

        public void Dispose()
        {
            // The extension goes first, so its link closes while the Receiver still listens;
            // stopping the Receiver then frees port 50000 for the next test's constructor.
            _extension.Dispose();
            _receiver.Stop();
        }

        private string[] Names()
        {
            // Reads the Name of every object in the source list; an item without one yields null
            // here, since GetValue creates an empty value for a missing key.
            return ((ObjectList)_extension.Properties["surroundButtonSource"]).Objects.Select(item => item.GetValue<string>("Name").Value).ToArray();
        }

        private string Label()
        {
            return ((PropertyValue<string>)_extension.Properties["surroundButtonsLabel"]).Value;
        }

        private string Title()
        {
            return ((PropertyValue<string>)_extension.Properties["titlestate"]).Value;
        }

        [Fact]
        public void ListsSelectsAndFollowsTheAudioFormat()
        {
            Assert.Equal(STEREO_TABLE, Names());
            Wait.For(() => _extension.Connected && Label() == "Stereo", what: "connected, in stereo");
            _extension.SendCommand("surroundItemSelected", "Dolby Surround");
            // The Receiver changes StereoMode only on an RC5 decode-mode key received while zone 1
            // is on a 2-channel source, so this shows the selection reached the device and that
            // the new mode came back to both the label and the title.
            Wait.For(() => _receiver.StereoMode == 0x04 && Label() == "Dolby Surround" && Title() == "Dolby Surround", what: "Dolby Surround");

            // A multichannel source on zone 1, chosen through the receiver driver.
            using (AvReceiver driver = new AvReceiver())
            {
                driver.Initialize(new IPAddress("127.0.0.1"), 50000);
                // A second connection changes zone 1's source; the Receiver sends the source
                // change and the new audio format to every connection, which is how the extension,
                // on its own link, is expected to switch tables.
                driver.ReceiverProtocol.SetVideoInput(VideoConnections.BlueRay);
                Wait.For(() => Names().SequenceEqual(MULTI_CHANNEL_TABLE), what: "the multichannel table");
            }
            // An extension disposed before Initialize has no link to close.
            new AVRExtension().Dispose();
        }

        [Fact]
        public void ANameNotInTheActiveTableSendsNothing()
        {
            Wait.For(() => Label() == "Stereo", what: "stereo");
            // Multi-Channel is only in the multichannel table while zone 1 is on a 2-channel
            // source, so this selection should be dropped; the next selection then shows the
            // extension still works, and the label history must never hold Multi-Channel.
            _extension.SendCommand("surroundItemSelected", "Multi-Channel");
            _extension.SendCommand("surroundItemSelected", "Neo:6 Music");
            Wait.For(() => _receiver.StereoMode == 0x08 && Label() == "Neo:6 Music", what: "Neo:6 Music");
            Assert.DoesNotContain("Multi-Channel", _labels);
        }

        [Fact]
        public void AnUnknownCommandStillAnswersSuccess()
        {
            // Only the result code is checked: a command name the extension doesn't handle is
            // expected to return Success rather than Error.
            Assert.Equal(OperationResultCode.Success, _extension.SendCommand("surroundVolumeUp").Code);
        }
    }
}
