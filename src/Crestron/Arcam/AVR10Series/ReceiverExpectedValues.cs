/*
 * Holds expected bass, treble, mute and volume values as strings, with one mismatch flag for each,
 * and has no behaviour of its own.
 */
namespace Janus.Crestron.Arcam.AVR10Series {
	internal class ReceiverExpectedValues {
		public string ExpectedBassLevel { get; set; }
		public string ExpectedTrebleLevel { get; set; }
		public string ExpectedMuteState { get; set; }
		public string ExpectedVolumeLevel { get; set; }

		public bool ExpectedBassDoesNotMatch { get; set; }
		public bool ExpectedTrebleDoesNotMatch { get; set; }
		public bool ExpectedMuteDoesNotMatch { get; set; }
		public bool ExpectedVolumeDoesNotMatch { get; set; }
	}
}
