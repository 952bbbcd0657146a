/*
 * Drives a two-zone AV receiver over TCP, or over a serial link that the host program relays,
 * turning host calls into framed commands and device replies into numbered join outputs. Setter
 * methods build a frame with createCommand and push it to the AVRMsgHandler queue, and they
 * publish the expected value through the callback delegates at once. Replies come back through
 * OnCompleteMessageReceived, which picks a handler by command code. Level handlers store the
 * reply, restart a one-shot timer and publish only when it fires, while _levelRequestPending
 * blocks step presses until a reply arrives. Poll spreads status requests over successive calls by
 * _pollState, and the source timers keep resending a requested input until a reply matches it.
 */
using System;
using Crestron.SimplSharp;
using Janus.Comms;
using Janus.Debug;
using Janus.Timer;
using Janus.MessageHandler;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;

namespace Janus.Crestron.Arcam.AVR10Series {
	
	/// <summary>
	/// One instance serves one receiver. Every output goes through the four callback properties,
	/// and every input arrives through the public fn methods, SetSerialRx and the internal reply
	/// entry point.
	/// </summary>
	public class AVRCS : IDisposable {

		protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(AVRCS).FullName);

		/// <summary>
		/// Receives (join, value) pairs for the AnalogJoin numbers. This callback and the other
		/// three are called without a null check, so all of them must be assigned before any setter
		/// is called or any reply is processed.
		/// </summary>
		public Analog_TwoIntParamDelegate AnalogOutCallbackFn { get; set; }

		public Digital_TwoIntParamDelegate DigitalOutCallbackFn { get; set; }

		/// <summary>
		/// Serial join 1 (SERIAL_TX) on this callback also carries outgoing bytes when
		/// CreateSerialConnection is used, because serialOut sends the port's transmit data here.
		/// </summary>
		public StringParamDelegate StrOutCallbackFn { get; set; }

		/// <summary>
		/// Called with (SerialArrayJoin, preset number, text) for each preset reply, so the host
		/// can fill lists indexed by preset.
		/// </summary>
		public StringArrayParamDelegate StrOutArrayCallbackFn { get; set; }

		/// <summary>
		/// Maps command text to the two-character payload that queueRC5Command sends with command
		/// code 0x08. Keys are the exact strings callers pass to fnRC5Command, fnPower, fnSetInput
		/// and fnMute. A key missing from the table raises KeyNotFoundException at lookup. The zone
		/// 1 and zone 2 source keys match the keys of the two source feedback tables below.
		/// </summary>
		private Dictionary<string, string> RC5_DATA = new Dictionary<string, string> {
			{"ZONE 1 ON", "\u0010{"},
			{"ZONE 1 OFF", "\u0010|"},
			{"ZONE 2 ON", "\u0017{"},
			{"ZONE 2 OFF", "\u0017|"},

			{"ZONE 1 AUX", "\u0010c"},
			{"ZONE 1 AV", "\u0010^"},
			{"ZONE 1 BD", "\u0010b"},
			{"ZONE 1 BLUETOOTH", "\u0010z"},
			{"ZONE 1 CD", "\u0010v"},
			{"ZONE 1 DAB", "\u0010H"},
			{"ZONE 1 FM", "\u0010\u001C"},
			{"ZONE 1 GAME", "\u0010a"},
			{"ZONE 1 NET", "\u0010\\"},
			{"ZONE 1 PVR", "\u0010`"},
			{"ZONE 1 SAT", "\u0010\u001B"},
			{"ZONE 1 STB", "\u0010d"},
			{"ZONE 1 UHD", "\u0010}"},
			{"ZONE 1 DISPLAY", "\u0010:"},

			{"ZONE 2 AUX", "\u0017\r"},
			{"ZONE 2 AV", "\u0017\t"},
			{"ZONE 2 BD", "\u0017\u0007"},
			{"ZONE 2 BLUETOOTH", "\u0017\u0016"},
			{"ZONE 2 CD", "\u0017\u0006"},
			{"ZONE 2 DAB", "\u0017\u0010"},
			{"ZONE 2 FM", "\u0017\u000E"},
			{"ZONE 2 GAME", "\u0017\u000B"},
			{"ZONE 2 NET", "\u0017\u0013"},
			{"ZONE 2 PVR", "\u0017\u000F"},
			{"ZONE 2 SAT", "\u0017\u0014"},
			{"ZONE 2 STB", "\u0017\u0008"},
			{"ZONE 2 UHD", "\u0017\u0017"},
			{"ZONE 2 FOLLOW ZONE 1", "\u0010\u0014"},

			{"VOLUME UP", "\u0010\u0010"},
			{"VOLUME DOWN", "\u0010\u0011"},
			{"ZONE 1 MUTE ON", "\u0010\u001A"},
			{"ZONE 1 MUTE OFF", "\u0010x"},
			{"ZONE 2 MUTE ON", "\u0017\u0004"},
			{"ZONE 2 MUTE OFF", "\u0017\u0005"},

			{"PLAY", "\u00105"},
			{"PAUSE", "\u00100"},
			{"STOP", "\u00106"},
			{"REWIND", "\u0010y"},
			{"FAST FORWARD", "\u00104"},
			{"SKIP BACK", "\u0010!"},
			{"SKIP FORWARD", "\u0010\u000B"},
			{"SHUFFLE", "\u0010L"},
			{"REPEAT", "\u00101"},

			{"RED", "\u0010)"},
			{"GREEN", "\u0010*"},
			{"YELLOW", "\u0010+"},
			{"BLUE", "\u00107"},

			{"DIRECT MODE ON", "\u0010N"},
			{"DIRECT MODE OFF", "\u0010O"},

			{"SELECT HDMI OUT 1", "\u0010I"},
			{"SELECT HDMI OUT 2", "\u0010J"},
			{"SELECT HDMI OUT 1 AND 2", "\u0010K"},

			{"UNIT DISPLAY OFF", "\u0010\u001F"},
			{"UNIT DISPLAY LOW", "\u0010\""},
			{"UNIT DISPLAY HIGH", "\u0010#"},

			{"NAVIGATE UP", "\u0010V"},
			{"NAVIGATE DOWN", "\u0010U"},
			{"NAVIGATE RIGHT", "\u0010P"},
			{"NAVIGATE LEFT", "\u0010Q"},
			{"OK", "\u0010W"},
			{"MENU", "\u0010R"},
			{"HOME", "\u0010+"},

			{"DECODE_MODE_CYCLE", "\u0010 "},
			{"DECODE_MODE_STEREO", "\u0010k"},
			{"DECODE_MODE_MULTI_CHANNEL", "\u0010j"},
			{"DECODE_MODE_DOLBY_SURROUND", "\u0010n"},
			{"DECODE_MODE_NEO_6_CINEMA", "\u0010o"},
			{"DECODE_MODE_NEO_6_MUSIC", "\u0010p"},
			{"DECODE_MODE_5_7_CH_STEREO", "\u0010E"},
			{"DECODE_MODE_DTS_NEURAL_X", "\u0010q"},
			{"DECODE_MODE_RESERVED", "\u0010r"},
			{"DECODE_MODE_DTS_VIRTUAL_X", "\u0010s"},
			{"DECODE_MODE_DOLBY_VIRTUAL_HEIGHT", "\u0010\u0017"},
			{"DECODE_MODE_AURO_NATIVE", "\u0010g"},
			{"DECODE_MODE_AURO_MATIC_3D", "\u0010G"},
			{"DECODE_MODE_AURO_MATIC", "\u0010h"}
		};

		/// <summary>
		/// Links each zone 1 source name to its feedback join. handleSourceFB and fnSetInput walk
		/// the whole table, writing 1 to the entry whose key equals the current source and 0 to
		/// every other entry, so at most one flag is high.
		/// </summary>
		private Dictionary<string, DigitalJoin> ZONE_1_SOURCE_FB = new Dictionary<string, DigitalJoin>
		{
			{"ZONE 1 AUX", DigitalJoin.ZONE1_IS_AUX},
			{"ZONE 1 AV", DigitalJoin.ZONE1_IS_AV},
			{"ZONE 1 BD", DigitalJoin.ZONE1_IS_BD},
			{"ZONE 1 BLUETOOTH", DigitalJoin.ZONE1_IS_BLUETOOTH},
			{"ZONE 1 CD", DigitalJoin.ZONE1_IS_CD},
			{"ZONE 1 DAB", DigitalJoin.ZONE1_IS_DAB},
			{"ZONE 1 FM", DigitalJoin.ZONE1_IS_FM},
			{"ZONE 1 GAME", DigitalJoin.ZONE1_IS_GAME},
			{"ZONE 1 NET", DigitalJoin.ZONE1_IS_NET},
			{"ZONE 1 PVR", DigitalJoin.ZONE1_IS_PVR},
			{"ZONE 1 SAT", DigitalJoin.ZONE1_IS_SAT},
			{"ZONE 1 STB", DigitalJoin.ZONE1_IS_STB},
			{"ZONE 1 UHD", DigitalJoin.ZONE1_IS_UHD},
			{"ZONE 1 DISPLAY", DigitalJoin.ZONE1_IS_DISPLAY}
		};

		/// <summary>
		/// Zone 2 counterpart of ZONE_1_SOURCE_FB. It has a FOLLOW ZONE 1 entry where zone 1 has
		/// DISPLAY, which matches the extra zero-byte case in the zone 2 branch of handleSourceFB.
		/// </summary>
		private Dictionary<string, DigitalJoin> ZONE_2_SOURCE_FB = new Dictionary<string, DigitalJoin>
		{
			{"ZONE 2 AUX", DigitalJoin.ZONE2_IS_AUX},
			{"ZONE 2 AV", DigitalJoin.ZONE2_IS_AV},
			{"ZONE 2 BD", DigitalJoin.ZONE2_IS_BD},
			{"ZONE 2 BLUETOOTH", DigitalJoin.ZONE2_IS_BLUETOOTH},
			{"ZONE 2 CD", DigitalJoin.ZONE2_IS_CD},
			{"ZONE 2 DAB", DigitalJoin.ZONE2_IS_DAB},
			{"ZONE 2 FM", DigitalJoin.ZONE2_IS_FM},
			{"ZONE 2 GAME", DigitalJoin.ZONE2_IS_GAME},
			{"ZONE 2 NET", DigitalJoin.ZONE2_IS_NET},
			{"ZONE 2 PVR", DigitalJoin.ZONE2_IS_PVR},
			{"ZONE 2 SAT", DigitalJoin.ZONE2_IS_SAT},
			{"ZONE 2 STB", DigitalJoin.ZONE2_IS_STB},
			{"ZONE 2 UHD", DigitalJoin.ZONE2_IS_UHD},
			{"ZONE 2 FOLLOW ZONE 1", DigitalJoin.ZONE2_IS_FOLLOW_ZONE1}
		};

		private SimplSharpString _strMessage = "";

		/// <summary>
		/// Replaced by a new handler in CreateTCPConnection and in CreateSerialConnection. The
		/// instance made in the constructor has no comms attached and only fills the field until
		/// one of those methods runs.
		/// </summary>
		private AVRMsgHandler _msgHandler;

		/// <summary>
		/// Set only on the TCP path and left null for serial, which is why Dispose checks it.
		/// </summary>
		private TCPSocketClient _comms;

		private bool disposed;

		/// <summary>
		/// Set only by CreateSerialConnection. SetSerialRx dereferences it, so SetSerialRx must not
		/// be called before that method.
		/// </summary>
		private J_SerialPort _serialPort;

		/// <summary>
		/// Has three states: null before any connection event, then true or false.
		/// ConnectionStateChanged reports only a change, so repeated events with the same state
		/// send nothing.
		/// </summary>
		private bool? _connected = null;

		/// <summary>
		/// Counts Poll calls from zero. The value 0 triggers every request in the chosen mode, and
		/// later values pick groups by their remainder modulo 6 or 12.
		/// </summary>
		private int _pollState = 0;

		/// <summary>
		/// Level set-points are kept in join units, not device units. 24/2 = 12 equals
		/// Treble.OFFSET, so the start value stands for 0 dB until feedback arrives. The same
		/// midpoint rule gives 12 for bass, 6 for balance and 20 for the two sub trims.
		/// </summary>
		private ushort _trebleEQ = 24/2;
		private ushort _bassEQ = 24/2;
		private ushort _balanceLevel = 12/2;
		private ushort _subTrimLevel = 40/2;
		private ushort _subStereoTrimLevel = 40/2;

		/// <summary>
		/// Zone power flags, written only by handlePowerFB. fnPower reads them to resolve TOGGLE,
		/// and fnSetInput reads them to decide whether to power a zone on first.
		/// </summary>
		private bool _z1PowerOn = false;
		private bool _z2PowerOn = false;
		/// <summary>
		/// Holds the last volume requested by fnSetVolume or confirmed by the volume timer.
		/// fnVolumeInc steps from this value.
		/// </summary>
		private ushort _masterVol1 = 0;
		private ushort _masterVol2 = 0;
		/// <summary>
		/// Written both by fnMute, when it resolves a toggle, and by handleMuteFB, so a toggle acts
		/// on whichever of the two wrote last.
		/// </summary>
		private bool _z1MuteState = false;
		private bool _z2MuteState = false;
		private ushort _lipSyncDelay = 0;
		private ushort _dolbyLevellerSetting = 0;
		/// <summary>
		/// Read and written only by fnDolbyVolume. handleDolbyVolFB updates the joins but not this
		/// field, so TOGGLE flips the value this class last sent.
		/// </summary>
		private bool _dolbyVolumeOn = false;
		/// <summary>
		/// Holds 0xFFFF until the first fnSetRoomEqMode call or room EQ reply; both of those clamp
		/// the value into 0 to 3.
		/// </summary>
		private ushort _roomEqMode = 0xFFFF;
		/// <summary>
		/// Raw feedback values that the reply handlers hold until their timers fire. The timer
		/// callbacks copy them into the matching set-point fields above and publish them.
		/// </summary>
		private ushort _masterVol1FB = 0;
		private ushort _masterVol2FB = 0;
		private ushort _trebleFB = 24/2;
		private ushort _bassFB = 24/2;
		private ushort _balanceFB = 12/2;
		private ushort _lipSyncFB = 0;
		private ushort _subTrimFB = 40/2;
		private ushort _subStereoTrimFB = 40/2;
		private ushort _dolbyLevellerFB = 0;
		/// <summary>
		/// Holds full table keys such as "ZONE 1 NET", or an empty string after an unlisted reply.
		/// handleSourceFB compares each new reply with these fields to decide whether to restart
		/// the BLUETOOTH, FM, DAB and NET poll timers.
		/// </summary>
		private string _zone1CurrentSource = "";
		private string _zone2CurrentSource = "";

		/// <summary>
		/// Source requested by fnSetInput and still waiting for confirmation. While the field is
		/// non-empty, each source reply that differs from it restarts the resend timer, and a
		/// matching reply clears it back to empty.
		/// </summary>
		private string _zone1TargetSource = "";
		private string _zone2TargetSource = "";

		/// <summary>
		/// The keys VOL1, VOL2, TREBLE1, BASS1, BALANCE1, LIPSYNC, SUBTRIM and SUBSTEREOTRIM mark a
		/// set command whose reply has not arrived. The step methods return at once while their key
		/// is present. The matching reply handler removes the key, and a heartbeat reply or a
		/// CONNECTED event clears them all, so a lost reply blocks stepping only until the next
		/// such event.
		/// </summary>
		private Dictionary<string, bool> _levelRequestPending = new Dictionary<string,bool>();

		/// <summary>
		/// Selects the Poll set. The value 2 asks only for the decode modes and audio format, 1
		/// asks only for source, volume, mute and power, and any other value runs the full set.
		/// handleSourceFB starts the per-source poll timers only when this field is exactly 0.
		/// </summary>
		public int limitPoll;

		/// <summary>
		/// Each level has its own one-shot timer, so feedback for one control is published
		/// independently of the others. The constructor binds each timer to its callback.
		/// </summary>
		private AsyncTimer _volZone1Timer = new AsyncTimer("VOL_ZONE1");
		private AsyncTimer _volZone2Timer = new AsyncTimer("VOL_ZONE2");
		private AsyncTimer _trebleTimer = new AsyncTimer("TREBLE");
		private AsyncTimer _bassTimer = new AsyncTimer("BASS");
		private AsyncTimer _balanceTimer = new AsyncTimer("BALANCE");
		private AsyncTimer _lipSyncTimer = new AsyncTimer("LIPSYNC");
		private AsyncTimer _subTrimTimer = new AsyncTimer("SUBTRIM");
		private AsyncTimer _subStereoTrimTimer = new AsyncTimer("SUBSTEREO");
		private AsyncTimer _dolbyLevellerTimer = new AsyncTimer("DOLBY");
		/// <summary>
		/// Repeating timers that query metadata for the active source. handleSourceFB starts or
		/// stops each of them when a zone's source changes.
		/// </summary>
		private AsyncTimer _bluetoothPollTimer = new AsyncTimer("BLUETOOTH_POLL");
		private AsyncTimer _netPollTimer = new AsyncTimer("NET_POLL");
		private AsyncTimer _fmPollTimer = new AsyncTimer("FM_POLL");
		private AsyncTimer _dabPollTimer = new AsyncTimer("DAB_POLL");
		/// <summary>
		/// Fallback timer that clears DAB_SCANNING if no later reply clears it.
		/// </summary>
		private AsyncTimer _dabScanningTimer = new AsyncTimer("DAB_SCAN");
		/// <summary>
		/// Repeating retry timers for fnSetInput. Their callbacks resend the target source until a
		/// reply matches it.
		/// </summary>
		private AsyncTimer _zone1SourceTimer = new AsyncTimer("ZONE1_SOURCE");
		private AsyncTimer _zone2SourceTimer = new AsyncTimer("ZONE2_SOURCE");

		public enum PollMode
		{
			FULL,
			HOME,
			EXTENSION
		}

		/// <summary>
		/// Join numbers passed as the first argument to StrOutCallbackFn; the host maps them to its
		/// string outputs.
		/// </summary>
		public enum SerialJoin : ushort
		{
			SERIAL_TX = 1,
			CONNECTION_STATUS = 2,
			SOFTWARE_VERSION = 3,
			ZONE1_CURRENT_SOURCE = 4,
			ZONE2_CURRENT_SOURCE = 5,
			ZONE1_VOLUME_TXT = 6,
			ZONE2_VOLUME_TXT = 7,
			NET_TITLE = 8,
			NET_ALBUM = 9,
			NET_ARTIST = 10,
			NET_APPLICATION = 11,
			NET_SAMPLE_RATE = 12,
			NET_AUDIO_ENCODER = 13,
			BT_TRACK = 14,
			DAB_STATION = 15,
			DAB_METALINE1 = 16,
			DAB_METALINE2 = 17,
			FM_FREQUENCY = 18,
			FM_GENRE = 19,
			FM_RDS = 20,
			BASS_TXT = 21,
			TREBLE_TXT = 22,
			BALANCE_TXT = 23,
			LIPSYNC_TXT = 24,
			SUBWOOFER_TRIM_TXT = 25,
			SUBWOOFER_STEREO_TRIM_TXT = 26,
			DOLBY_LEVELLER_TXT = 27,
			ROOM_EQ_TXT = 28
		}

		/// <summary>
		/// First argument to StrOutArrayCallbackFn. The second argument there is the preset number.
		/// </summary>
		public enum SerialArrayJoin : ushort
		{
			RADIO_PRESET_TYPE = 0,
			RADIO_PRESET_NAME = 1
		}

		/// <summary>
		/// Join numbers for DigitalOutCallbackFn. Most groups that describe one setting, such as
		/// the three COMPRESSION joins, are written together, with exactly one of them set to 1.
		/// </summary>
		public enum DigitalJoin : ushort
		{
			CONNECTED = 1,
			UNIT_IS_ON = 2,
			UNIT_IS_OFF = 3,
			ZONE1_IS_ON = 4,
			ZONE1_IS_OFF = 5,
			ZONE2_IS_ON = 6,
			ZONE2_IS_OFF = 7,

			ZONE1_IS_AUX = 8,
			ZONE1_IS_AV = 9,
			ZONE1_IS_BD = 10,
			ZONE1_IS_BLUETOOTH = 11,
			ZONE1_IS_CD = 12,
			ZONE1_IS_DAB = 13,
			ZONE1_IS_FM = 14,
			ZONE1_IS_GAME = 15,
			ZONE1_IS_NET = 16,
			ZONE1_IS_PVR = 17,
			ZONE1_IS_SAT = 18,
			ZONE1_IS_STB = 19,
			ZONE1_IS_UHD = 20,
			ZONE1_IS_DISPLAY = 21,

			ZONE2_IS_AUX = 22,
			ZONE2_IS_AV = 23,
			ZONE2_IS_BD = 24,
			ZONE2_IS_BLUETOOTH = 25,
			ZONE2_IS_CD = 26,
			ZONE2_IS_DAB = 27,
			ZONE2_IS_FM = 28,
			ZONE2_IS_GAME = 29,
			ZONE2_IS_NET = 30,
			ZONE2_IS_PVR = 31,
			ZONE2_IS_SAT = 32,
			ZONE2_IS_STB = 33,
			ZONE2_IS_UHD = 34,
			ZONE2_IS_FOLLOW_ZONE1 = 35,

			ZONE1_MUTE_IS_ON = 36,
			ZONE1_MUTE_IS_OFF = 37,
			ZONE2_MUTE_IS_ON = 38,
			ZONE2_MUTE_IS_OFF = 39,

		// DIGITALS
			STOPPED = 40,

			TRANSITIONING = 41,

			PLAYING = 42,

			PAUSED = 43,

			DAB_SCANNING = 44,

			FM_SCANNING = 45,

			BT_CONNECTED = 46,

			COMPRESSION_OFF = 47,
		
			COMPRESSION_MEDIUM = 48,

			COMPRESSION_HIGH = 49,

			INPUT_IS_ANALOGUE = 50,

			INPUT_IS_DIGITAL = 51,

			INPUT_IS_HDMI = 52,

			DOLBY_VOLUME_IS_ON = 53,

			DOLBY_VOLUME_IS_OFF = 54,

			DOLBY_LEVELLER_IS_OFF = 55,

			IMAX_ENHANCED_IS_ON = 56,
			
			IMAX_ENHANCED_IS_OFF = 57,

			IMAX_ENHANCED_IS_AUTO = 58,

			DIRECT_MODE_IS_ON = 59,

			DIRECT_MODE_IS_OFF = 60,

			HDMI_OUT_1 = 61,

			HDMI_OUT_2 = 62,

			HDMI_OUT_1_AND_2 = 63,

			ZONE1_IS_STEREO = 64,

			ZONE1_IS_MULTI_CHAN = 65
		}

		/// <summary>
		/// Join numbers for AnalogOutCallbackFn. Level joins carry values in the ranges of the
		/// enums below, not in device units.
		/// </summary>
		public enum AnalogJoin : ushort
		{
			ZONE1_VOLUME = 1,
			ZONE2_VOLUME = 2,
			BASS = 3,
			TREBLE = 4,
			BALANCE = 5,
			LIPSYNC = 6,
			SUBWOOFER_TRIM = 7,
			SUBWOOFER_STEREO_TRIM = 8,
			DOLBY_LEVELLER = 9,
			ROOM_EQ_MODE = 10,
			DECODE_MODE_STEREO = 11,
			DECODE_MODE_MULTI_CHANNEL = 12
		}

		/// <summary>
		/// Each range enum gives the inclusive MIN and MAX that valueCheck accepts, plus an OFFSET,
		/// which is the join value that stands for zero on the device. For example, bass value 9 is
		/// 9 - 12 = -3 dB.
		/// </summary>
		public enum Volume
		{
			MIN = 0,
			MAX = 99,
			INCREMENT = 1,
			OFFSET = 0,
		}

		public enum Bass
		{
			MIN = 0,
			MAX = 24,
			INCREMENT = 1,
			OFFSET = 12,
		}

		public enum Treble
		{
			MIN = 0,
			MAX = 24,
			INCREMENT = 1,
			OFFSET = 12,
		}

		public enum Balance
		{
			MIN = 0,
			MAX = 12,
			INCREMENT = 1,
			OFFSET = 6,
		}

		/// <summary>
		/// Lip sync values are milliseconds in steps of 5. fnSetLipSync sends delay / 5, and
		/// handleLipSyncFB multiplies the reply by 5.
		/// </summary>
		public enum LipSync
		{
			MIN = 0,
			MAX = 250,
			INCREMENT = 5,
			OFFSET = 0,
		}

		/// <summary>
		/// The sub trim text shows (level - 20) / 2 dB, so the range 0 to 40 displays as -10 to 10
		/// dB.
		/// </summary>
		public enum SubTrim
		{
			MIN = 0,
			MAX = 40,
			INCREMENT = 1,
			OFFSET = 20,
		}

		public enum SubStereoTrim
		{
			MIN = 0,
			MAX = 40,
			INCREMENT = 1,
			OFFSET = 20,
		}

		public enum DolbyLeveller
		{
			MIN = 0,
			MAX = 10,
			INCREMENT = 1,
			OFFSET = 0,
		}

		/// <summary>
		/// Values published on the two DECODE_MODE analog joins. Numbering starts at 1, so AURO_2D
		/// is 13.
		/// </summary>
		public enum DecodeMode
		{
			STEREO = 1,
			MULTI_CHANNEL,
			DOLBY_SURROUND,
			NEO_6_CINEMA,
			NEO_6_MUSIC,
			FIVE_SEVEN_CH_STEREO,
			DTS_NEURAL_X,
			RESERVED,
			DTS_VIRTUAL_X,
			DOLBY_VIRTUAL_HEIGHT,
			AURO_NATIVE,
			AURO_MATIC_3D,
			AURO_2D
		}
		
		/// <summary>
		/// Signatures the host assigns to the callback properties. Each one carries the join number
		/// first.
		/// </summary>
		public delegate void StringParamDelegate(ushort value, SimplSharpString str);
		public delegate void StringArrayParamDelegate(ushort value, ushort value2, SimplSharpString str);
		public delegate void Digital_TwoIntParamDelegate(ushort value, ushort value2);
		public delegate void Analog_TwoIntParamDelegate(ushort value, ushort value2);

		public AVRCS() {

			// This handler lets the object exist before a connection is chosen. All sixteen timer
			// callbacks are bound below, once, for the life of the object.
			this._msgHandler = new AVRMsgHandler(this);

			// set the callbacks on the various timers
			this._zone1SourceTimer.Callback = this._onZone1ResendSource;
			this._zone2SourceTimer.Callback = this._onZone2ResendSource;
			this._bluetoothPollTimer.Callback = this._onSendBluetoothStatus;
			this._fmPollTimer.Callback = this._onSendFMStatus;
			this._dabPollTimer.Callback = this._onSendDABStatus;
			this._netPollTimer.Callback = this._onSendNetStatus;
			this._volZone1Timer.Callback = this._onSendZone1VolFB;
			this._volZone2Timer.Callback = this._onSendZone2VolFB;
			this._trebleTimer.Callback = this._onSendTrebleFB;
			this._bassTimer.Callback = this._onSendBassFB;
			this._dolbyLevellerTimer.Callback = this._onSendDolbyLevellerFB;
			this._balanceTimer.Callback = this._onSendBalanceFB;
			this._subTrimTimer.Callback = this._onSendSubTrimFB;
			this._lipSyncTimer.Callback = this._onSendLipSyncFB;
			this._subStereoTrimTimer.Callback = this._onSendSubStereoTrimFB;
			this._dabScanningTimer.Callback = this._onCancelDABScanning;
		}

		
		
		/// <summary>
		/// Transmit hook for the serial path. J_SerialPort calls it with outgoing bytes, which
		/// leave on the SERIAL_TX string join for the host to send.
		/// </summary>
		private void serialOut(SimplSharpString strMessage)
		{
			StrOutCallbackFn((ushort)SerialJoin.SERIAL_TX, strMessage);
		}

		/// <summary>
		/// Passes bytes received by the host to the serial port object. Valid only after
		/// CreateSerialConnection, because _serialPort is null before that.
		/// </summary>
		public void SetSerialRx(string msg)
		{
			this._serialPort.SimplRxSerialMessage(msg);
		}

		/// <summary>
		/// Publishes the text and the CONNECTED flag together so the two outputs agree.
		/// </summary>
		private void SendConnStatus(SimplSharpString connStatus, ushort connState)
		{
			StrOutCallbackFn((ushort)SerialJoin.CONNECTION_STATUS, connStatus);
			DigitalOutCallbackFn((ushort)DigitalJoin.CONNECTED, connState);
		}
		
		/// <summary>
		/// Called by the message handler when the connection state changes. The CONNECTED branch
		/// reports when _connected is null or false, so the first connection is always announced.
		/// The other branch reports only when _connected is true, so a failure before any
		/// connection leaves both outputs untouched. Clearing _levelRequestPending on connect lets
		/// step presses work again after replies were lost while the link was down.
		/// </summary>
		private void ConnectionStateChanged(int newState, int oldState)
		{
			// Any state other than CONNECTED counts as disconnected.
			if (newState == AVRMsgHandler.CONNECTED)
			{
				DBG.d("CONNECTED");
				if ((_connected == false && _connected != null) || _connected == null)
				{
					_connected = true;
					SendConnStatus("CONNECTED", 1);
				}
				_levelRequestPending.Clear();
			}
			else
			{
				DBG.d("DISCONNECTED");
				if (_connected == true && _connected != null)
				{
					_connected = false;
					SendConnStatus("DISCONNECTED", 0);
				}
			}
		}

		/// <summary>
		/// Entry point for parsed replies. The switch picks a handler by command code and ignores
		/// codes it does not list. Handlers that are given data[0] or data[1] assume the payload
		/// has at least that many characters, and an empty payload raises IndexOutOfRangeException.
		/// Only handlers whose reply differs by zone receive the zone, and only the now-playing
		/// handler reads the tag.
		/// </summary>
		internal void OnCompleteMessageReceived(ushort zone, byte commandCode, string data, string tag)
		{
			switch (commandCode)
			{
				case 0x00:
					this.handlePowerFB(zone, data);
					break;
				case 0x03:
					this.handleFMGenreFB(data);
					break;
				case 0x04:
					this.handleSoftwareVerFB(data);
					break;
				case 0x1D:
					this.handleSourceFB(zone, data);
					break;
				case 0x0B:
					this.handleAudioInputFB(data);
					break;
				case 0x0D:
					this.handleVolumeFB(zone, data);
					break;
				case 0x0E:
					this.handleMuteFB(zone, data);
					break;
				case 0x0F:
					this.handleDirectModeFB(data);
					break;
				case 0x10:
					this.handleDecodeModeStereo(data[0]);
					break;
				case 0x11:
					this.handleDecodeModeMultiChannel(data[0]);
					break;
				case 0x12:
					this.handleRDSFB(data);
					break;
				case 0x16:
					this.handleFMFreqFB(data);
					break;
				case 0x18:
					this.handleDABStationFB(data);
					break;
				case 0x19:
					this.handleDABTypeFB(data);
					break;
				case 0x1A:
					this.handleDABInfoFB(data);
					break;
				case 0x1B:
					this.handleRadioPresetDetailsFB(data);
					break;
				case 0x0C:
					this.handleIMAXFB(data);
					break;
				case 0x25:
					this.handleHeartbeat();
					break;
				case 0x35:
					this.handleTrebleFB(data[0]);
					break;
				case 0x36:
					this.handleBassFB(data[0]);
					break;
				case 0x37:
					this.handleRoomEqFB(data[0]);
					break;
				case 0x38:
					this.handleDolbyVolFB(data);
					break;
				case 0x39:
					this.handleDolbyLevellerFB(data);
					break;
				case 0x3B:
					this.handleBalanceFB(data[0]);
					break;
				case 0x3F:
					this.handleSubTrimFB(data[0]);
					break;
				case 0x40:
					this.handleLipSyncFB(data[0]);
					break;
				case 0x41:
					this.handleCompressionFB(data);
					break;
				case 0x45:
					this.handleSubStereoTrimFB(data[0]);
					break;
				case 0x24:
					this.DABScanningFB(data);
					break;
				case 0x43:
					// The audio format value is the second payload character, not the first.
					this.handleAudioFormat(data[1]);
					break;
				case 0x1C:
					this.handleTransportStatus(data);
					break;
				case 0x28:
					this.handleInputConfig(data);
					break;
				case 0x4F:
					this.handleHDMIOutputFB(data);
					break;
				case 0x50:
					this.bluetoothStatusFB(data);
					break;
				case 0x64:
					this.handleNowPlayingFB(data, tag);
					break;
			}
		}

		/// <summary>
		/// Only the first word is checked. If that word contains "debug" in any case, the whole
		/// split line goes to the debug console handler; any other text is ignored.
		/// </summary>
		public void ConsoleCommand(SimplSharpString cmd)
		{
			string[] split = cmd.ToString().Split(' ');
			if (split[0].ToLower().Contains("debug"))
			{
				Janus.Debug.Debug.ConsoleCommand(split);
				DBG.d("Debugging has been enabled");
			}

		}

		/// <summary>
		/// Code page 28591 (ISO-8859-1) maps each character from 0 to 255 to one byte. It is used
		/// here only for logging; the string itself is queued. Every queue item carries
		/// BlockTagsType.SINGLE, 3000 and 2, whatever the command.
		/// </summary>
		private void sendToQueue(string cmd, string tag, int priority)
		{
			DBG.dbin("sendToQueue", Encoding.GetEncoding(28591).GetBytes(cmd));
			DBG.d("sendToQueue " + Janus.Debug.Debug.hexify(Encoding.GetEncoding(28591).GetBytes(cmd)));

			this._msgHandler.AddMessage(new MessageItem(cmd, tag, BlockTagsType.SINGLE, 3000, 2, priority));
		}

		/// <summary>
		/// Queues one slice of status requests per call. The first call (_pollState 0) queues every
		/// request of the mode at priority 0. Later calls use priority -1 and queue only the groups
		/// whose remainder matches. In the full set, call 7 gives 7 % 6 = 1 and 7 % 12 = 7, so only
		/// the two volume requests go out. Call 15 gives 3 and 3, so only the power requests go
		/// out.
		/// </summary>
		internal void Poll()
		{
			int priority = (_pollState == 0) ? 0 : -1;

			// Decode-mode set. The three requests rotate every 6 calls, and calls whose remainder
			// is 3, 4 or 5 queue nothing.
			if (limitPoll == 2)
			{
				if (_pollState == 0 || _pollState % 6 == 0)
				{
					queueCommand(0x01, "\u0010", "\u00f0", "GET_2CH_MODE", priority);
				}

				if (_pollState == 0 || _pollState % 6 == 1)
				{
					queueCommand(0x01, "\u0011", "\u00f0", "GET_MCH_MODE", priority);
				}

				if (_pollState == 0 || _pollState % 6 == 2)
				{
					queueCommand(0x01, "C", "\u00f0", "GET_AUDIO_FORMAT", priority);
				}
			}
			else if (limitPoll == 1)
			{
				// Basic set. It uses the same first four groups as the full set below; power
				// repeats every 12 calls and the rest every 6.
				if (_pollState == 0 || _pollState % 6 == 0)
				{
					queueCommand(0x01, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE1", priority);
					queueCommand(0x02, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 6 == 1)
				{
					queueCommand(0x01, "\r", "\u00f0", "REQUEST_VOLUME_ZONE1", priority);
					queueCommand(0x02, "\r", "\u00f0", "REQUEST_VOLUME_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 6 == 2)
				{
					queueCommand(0x01, "\u000e", "\u00f0", "REQUEST_MUTE_ZONE1", priority);
					queueCommand(0x02, "\u000e", "\u00f0", "REQUEST_MUTE_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 3)
				{
					queueCommand(0x01, "\u0000", "\u00f0", "REQUEST_POWER_ZONE1", priority);
					queueCommand(0x02, "\u0000", "\u00f0", "REQUEST_POWER_ZONE2", priority);
				}
			}
			else
			{
				// Full set. Groups on % 6 repeat twice as often as groups on % 12. Remainders 6, 7
				// and 8 of the 12-cycle add nothing beyond the % 6 groups.
				if (_pollState == 0 || _pollState % 6 == 0)
				{
					queueCommand(0x01, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE1", priority);
					queueCommand(0x02, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 6 == 1)
				{
					queueCommand(0x01, "\r", "\u00f0", "REQUEST_VOLUME_ZONE1", priority);
					queueCommand(0x02, "\r", "\u00f0", "REQUEST_VOLUME_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 6 == 2)
				{
					queueCommand(0x01, "\u000e", "\u00f0", "REQUEST_MUTE_ZONE1", priority);
					queueCommand(0x02, "\u000e", "\u00f0", "REQUEST_MUTE_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 3)
				{
					queueCommand(0x01, "\u0000", "\u00f0", "REQUEST_POWER_ZONE1", priority);
					queueCommand(0x02, "\u0000", "\u00f0", "REQUEST_POWER_ZONE2", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 4)
				{
					queueCommand(0x01, "\u003f", "\u00f0", "REQUEST_SUB_TRIM", priority);
					queueCommand(0x01, "\u0045", "\u00f0", "REQUEST_SUB_STEREO_TRIM", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 5)
				{
					queueCommand(0x01, "\u0028", "\u00f0", "REQUEST_INPUT_CONFIG", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 9)
				{
					// This is the only poll request that sends data 0xF1 instead of 0xF0.
					queueCommand(0x01, "\u0004", "\u00f1", "REQUEST_FW_VERSION", priority);
					queueCommand(0x01, "\u004F", "\u00f0", "REQUEST_VIDEO_OUTPUT", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 10)
				{
					queueCommand(0x01, "\u003b", "\u00f0", "REQUEST_BALANCE", priority);
					queueCommand(0x01, "\u0041", "\u00f0", "REQUEST_COMPRESSION", priority);
					queueCommand(0x01, "\u000c", "\u00f0", "REQUEST_IMAX_ENHANCED", priority);
				}

				if (_pollState == 0 || _pollState % 12 == 11)
				{
					queueCommand(0x01, "\u000f", "\u00f0", "REQUEST_DIRECT_MODE", priority);

					// These three requests use the four-argument overload, so they go out at
					// priority 0 even on later calls, unlike the rest of the cycle.
					queueCommand(0x01, "\u0010", "\u00f0", "GET_2CH_MODE");
					queueCommand(0x01, "\u0011", "\u00f0", "GET_MCH_MODE");
					queueCommand(0x01, "C", "\u00f0", "GET_AUDIO_FORMAT");
				}
			}

			// Incremented after queuing, so the next call sees the next slot.
			this._pollState++;
		}

		internal void SendHeartbeat()
		{
			// Queued at priority -1, the same priority as the later poll requests. Its reply
			// reaches handleHeartbeat through code 0x25.
			this.queueCommand(0x01, "\u0025", "\u00f0", "HEARTBEAT", -1);
		}

		private void handleHeartbeat()
		{
			// Releases every pending level, so step presses are accepted again even if a level
			// reply never arrived.
			this._levelRequestPending.Clear();
		}

		private string createCommand(ushort zone, string commandCode, string data)
		{
			// Frame layout: '!', the zone as one character, the command code, the data length as
			// one character, the data, then a carriage return. For example, fnSetVolume(1, 40)
			// yields six characters: '!', char 1, CR, char 1, char 40, CR.
			return "!" + (char)zone + commandCode + (char)data.Length + data + "\r";
		}

		public void queueCommand(ushort zone, string commandCode, string data, string tag)
		{
			// Uses the default priority 0. fnSetVolume is the only setter that passes a different
			// priority (1).
			this.queueCommand(zone, commandCode, data, tag, 0);
		}

		public void queueCommand(ushort zone, string commandCode, string data, string tag, int priority)
		{
			string cmd = this.createCommand(zone, commandCode, data);
			this.sendToQueue(cmd, tag, priority);
		}

		private void queueRC5Command(ushort zone, string data, string tag)
		{
			// Wraps an RC5 payload in command code 0x08 at priority 0. The tag is free text that
			// goes to the queue item.
			string cmd = this.createCommand(zone, "\u0008", data);
			this.sendToQueue(cmd, tag, 0);
		}

		/// <summary>
		/// Looks up the command text in RC5_DATA and tags the frame with that text. Unknown text
		/// raises KeyNotFoundException before anything is queued.
		/// </summary>
		public void fnRC5Command(ushort zone, SimplSharpString command)
		{
			string cmd = command.ToString();
			string rc5 = this.RC5_DATA[cmd];
			this.queueRC5Command(zone, rc5, cmd);
		}

		/// <summary>
		/// Queues one request for each preset from 1 through 48, with the preset number as the
		/// single data character. handleRadioPresetDetailsFB handles the replies.
		/// </summary>
		public void fnGetPresets()
		{
			for (int i = 1; i < 49; i++)
			{
				this.queueCommand(0x01, "\u001b", ((char)i).ToString(), "PRESET_RECALL_" + i);
			}
		}

		public void fnRadioPreset(int preset)
		{
			// Sends the preset number as the single data character, with no range check.
			this.queueCommand(0x01, "\u0015", ((char)preset).ToString(), "PRESET_RECALL");
		}

		/// <summary>
		/// Step check: UP passes when current + increment stays at or below max, and any other
		/// action passes when current - increment stays at or above min.
		/// </summary>
		private bool valueCheck(string action, int current, int max, int min, int increment)
		{
			if (action == "UP")
			{
				if ((current + increment) <= max)
				{
					return true;
				}
			}
			else
			{
				if ((current - increment) >= min) 
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Inclusive range test that every setter runs before sending anything. Callers pass ushort
		/// values, so a step below 0 has already wrapped to 65535 and fails the max test.
		/// </summary>
		private bool valueCheck(int value, int max, int min)
		{
			if (value <= max && value >= min)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The zone argument is not read; the command text alone chooses the zones. ON and OFF
		/// address both zones as two separate RC5 frames. TOGGLE uses the last power state from
		/// feedback, so before any power reply it always sends ON.
		/// </summary>
		public void fnPower(ushort zone, SimplSharpString command)
		{
			string c = command.ToString();

			switch (c)
			{
				case "ON":
					this.queueRC5Command(0x01, this.RC5_DATA["ZONE 1 ON"], "Z1POWER");
					this.queueRC5Command(0x02, this.RC5_DATA["ZONE 2 ON"], "Z2POWER");
					break;
				case "ZONE 1 ON":
					this.queueRC5Command(0x01, this.RC5_DATA["ZONE 1 ON"], "Z1POWER");
					break;
				case "ZONE 2 ON":
					this.queueRC5Command(0x02, this.RC5_DATA["ZONE 2 ON"], "Z2POWER");
					break;
				case "OFF":
					this.queueRC5Command(0x01, this.RC5_DATA["ZONE 1 OFF"], "Z1POWER");
					this.queueRC5Command(0x02, this.RC5_DATA["ZONE 2 OFF"], "Z2POWER");
					break;
				case "ZONE 1 OFF":
					this.queueRC5Command(0x01, this.RC5_DATA["ZONE 1 OFF"], "Z1POWER");
					break;
				case "ZONE 2 OFF":
					this.queueRC5Command(0x02, this.RC5_DATA["ZONE 2 OFF"], "Z2POWER");
					break;
				case "ZONE 1 TOGGLE":
					if (_z1PowerOn)
					{
						this.queueRC5Command(0x01, this.RC5_DATA["ZONE 1 OFF"], "Z1POWER");
					}
					else
					{
						this.queueRC5Command(0x01, this.RC5_DATA["ZONE 1 ON"], "Z1POWER");
					}
					break;
				case "ZONE 2 TOGGLE":
					if (_z2PowerOn)
						{
							this.queueRC5Command(0x02, this.RC5_DATA["ZONE 2 OFF"], "Z2POWER");
					}
					else
					{
							this.queueRC5Command(0x02, this.RC5_DATA["ZONE 2 ON"], "Z2POWER");
					}
					break;
				default:
					DBG.d("Unknown power command: " + c);
					break;
			}
		}

		/// <summary>
		/// Powers the zone on first when its last reported state is off. It then sends the source
		/// RC5 code, records it as the target and requests the current source, so that
		/// handleSourceFB can confirm it or start resending. Any zone other than 1 takes the zone 2
		/// path for the target and flags. The command must be an RC5_DATA key; otherwise
		/// fnRC5Command throws, possibly after the power frame has already been queued.
		/// </summary>
		public void fnSetInput(ushort zone, SimplSharpString command)
		{
			Dictionary<string, DigitalJoin> targetCollection = ZONE_1_SOURCE_FB;

			if (zone == 0x01 && !_z1PowerOn)
			{
				fnPower(0x01, "ON");
			}
			else if (zone == 0x02 && !_z2PowerOn)
			{
				fnPower(0x02, "ON");
			}

			fnRC5Command(zone, command);
		
			if (zone == 0x01)
			{
				_zone1TargetSource = command.ToString();
				queueCommand(0x01, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE1");
			}
			else
			{
				_zone2TargetSource = command.ToString();
				targetCollection = ZONE_2_SOURCE_FB;
				queueCommand(0x02, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE2");
			}

			// The requested source's flag goes high before the device confirms it. handleSourceFB
			// later overwrites every flag with the reported state.
			foreach (KeyValuePair<string, DigitalJoin> entry in targetCollection)
			{
				ushort val = (ushort)((command.ToString() == entry.Key) ? 1 : 0);
				DigitalOutCallbackFn((ushort)entry.Value, val);
			}
		}

		public void fnSetVolume(ushort zone, ushort volume)
		{
			// Accepts 0 to 99 inclusive. Marks the VOL key for the zone as pending before queuing
			// at priority 1, then publishes the requested value at once. This text has no '%',
			// while the timer feedback adds one. Any zone other than 1 updates the zone 2 fields.
			if (this.valueCheck(volume, (int)Volume.MAX, (int)Volume.MIN))
			{
				// The level goes out as one character whose code is the level itself, so 40
				// becomes character 40.
				string value = ((char)volume).ToString();
				_levelRequestPending["VOL" + zone] = true;
				this.queueCommand(zone, "\r", value, "VOLUME CHANGE" + zone, 1);
				if (zone == 0x01)
				{
					_masterVol1 = volume;
					AnalogOutCallbackFn((ushort)AnalogJoin.ZONE1_VOLUME, volume);
					StrOutCallbackFn((ushort)SerialJoin.ZONE1_VOLUME_TXT, volume.ToString());
				}
				else
				{
					_masterVol2 = volume;
					AnalogOutCallbackFn((ushort)AnalogJoin.ZONE2_VOLUME, volume);
					StrOutCallbackFn((ushort)SerialJoin.ZONE2_VOLUME_TXT, volume.ToString());
				}
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetVolume : Out of range");
			}
		}

		public void fnVolumeInc(ushort zone, SimplSharpString action)
		{
			// Ignored while the previous volume reply is outstanding.
			if (_levelRequestPending.ContainsKey("VOL" + zone))
			{
				return;
			}

			// Steps by one from the stored value. DOWN at 0 wraps the ushort to 65535 and UP at 99
			// gives 100, and fnSetVolume rejects both. Any other action resends the current value.
			ushort volume = (zone == 0x01) ? _masterVol1 : _masterVol2;

			if (action.ToString() == "UP")
			{
				volume++;
			}
			else if (action.ToString() == "DOWN")
			{
				volume--;
			}

			this.fnSetVolume(zone, volume);
		}

		public void fnMute(ushort zone, SimplSharpString action)
		{
			string cmd = action.ToString();

			// TOGGLE text is first rewritten to an explicit ON or OFF from the stored state, and
			// that state is flipped at once. Any other text goes to RC5_DATA unchanged, so it must
			// be a table key. Only the four MUTE ON and OFF keys also update the joins below.
			switch (cmd)
			{
				case "ZONE 1 MUTE TOGGLE" :
					if (_z1MuteState)
					{
						cmd = "ZONE 1 MUTE OFF";
						_z1MuteState = false;
					}
					else
					{
						cmd = "ZONE 1 MUTE ON";
						_z1MuteState = true;
					}
					break;

				case "ZONE 2 MUTE TOGGLE" :
					if (_z2MuteState)
					{
						cmd = "ZONE 2 MUTE OFF";
						_z2MuteState = false;
					}
					else
					{
						cmd = "ZONE 2 MUTE ON";
						_z2MuteState = true;
					}
					break;
			}

			this.queueRC5Command(zone, this.RC5_DATA[cmd], "MUTE" + zone);

			// Publishes the expected state without waiting for handleMuteFB. Text that matches
			// none of the four keys leaves the joins unchanged.
			if (cmd == "ZONE 1 MUTE ON")
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_ON, 1);
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_OFF, 0);
			}
			else if (cmd == "ZONE 1 MUTE OFF")
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_ON, 0);
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_OFF, 1);
			}
			else if (cmd == "ZONE 2 MUTE ON")
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_ON, 1);
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_OFF, 0);
			}
			else if (cmd == "ZONE 2 MUTE OFF")
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_ON, 0);
				DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_OFF, 1);
			}
		}

		public void fnDABScan()
		{
			// DABScanningFB tracks the scan that follows through the DAB_SCANNING join.
			queueCommand(0x01, "$", "\u00f0", "DAB SCAN");
		}

		public void fnFMScan(SimplSharpString action)
		{
			string actionParam = "";

			// Only UP and DOWN are sent; any other text returns with nothing queued.
			if (action.ToString() == "UP")
			{
				actionParam = "\u0001";
			}
			else if (action.ToString() == "DOWN")
			{
				actionParam = "\u0002";
			}
			else
			{
				return;
			}

			queueCommand(0x01, "#", actionParam, "FM SCAN");
		}

		public void fnFMTune(SimplSharpString action)
		{
			string actionParam = "";

			// Unlike fnFMScan, this method does not reject other text. The frame goes out with
			// empty data and a length character of zero.
			if (action.ToString() == "UP")
			{
				actionParam = "\u0001";
			}
			else if (action.ToString() == "DOWN")
			{
				actionParam = "\0";
			}

			queueCommand(0x01, "\u0016", actionParam, "FM TUNE");
		}

		public void fnSetTreble(ushort eq)
		{
			// Join value 0 to 24 maps to device -12 to +12. Zero and positive values go as
			// themselves, and negative values as 128 plus the magnitude. For example, eq 9 gives 9
			// - 12 = -3, which is sent as character 131; handleTrebleFB turns 131 back into 12 - 3
			// = 9.
			int eqCalc = eq - (int)Treble.OFFSET;
			if (this.valueCheck(eq, (int)Treble.MAX, (int)Treble.MIN))
			{
				string val = "";
				if (eqCalc >= 0)
				{
					val = ((char)eqCalc).ToString();
				}
				else if (eqCalc < 0)
				{
					val = ((char)(128 + (-eqCalc))).ToString();
				}

				_trebleEQ = eq;
				// Set before queuing, so fnTrebleInc drops any step press that arrives in the
				// meantime.
				_levelRequestPending["TREBLE1"] = true;
				queueCommand(0x01, "\u0035", val, "TREBLE EQ");
				AnalogOutCallbackFn((ushort)AnalogJoin.TREBLE, eq);
				StrOutCallbackFn((ushort)SerialJoin.TREBLE_TXT, (eqCalc).ToString() + "dB");
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetTreble : Out of range");
			}
		}

	
		public void fnTrebleInc(SimplSharpString action)
		{
			// Steps from the stored set-point, which timer feedback overwrites. fnSetTreble
			// rejects both the ushort wrap below 0 and the value 25.
			if (_levelRequestPending.ContainsKey("TREBLE1"))
			{
				return;
			}

			ushort eq = _trebleEQ;

			if (action.ToString() == "UP")
			{
				eq++;
			}
			else if (action.ToString() == "DOWN")
			{
				eq--;
			}

			this.fnSetTreble(eq);
		}

		public void fnSetBass(ushort eq)
		{
			// Uses the same encoding as fnSetTreble over the bass range: eq 20 gives +8, sent as
			// character 8, and eq 0 gives -12, sent as character 140.
			int eqCalc = eq - (int)Bass.OFFSET;
			if (this.valueCheck(eq, (int)Bass.MAX, (int)Bass.MIN))
			{
				string val = "";

				if (eqCalc >= 0)
				{
					val = ((char)eqCalc).ToString();
				}
				else if (eqCalc < 0)
				{
					val = ((char)(128 + (-eqCalc))).ToString();
				}

				_bassEQ = eq;
				_levelRequestPending["BASS1"] = true;
				this.queueCommand(0x01, "\u0036", val, "BASS EQ");
				AnalogOutCallbackFn((ushort)AnalogJoin.BASS, eq);
				StrOutCallbackFn((ushort)SerialJoin.BASS_TXT, (eqCalc).ToString() + "dB");
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetBass : Out of range");
			}
		}

		public void fnBassInc(SimplSharpString action)
		{
			// Mirror of fnTrebleInc for bass, blocked while BASS1 is pending.
			if (_levelRequestPending.ContainsKey("BASS1"))
			{
				return;
			}

			ushort eq = _bassEQ;

			if (action.ToString() == "UP")
			{
				eq++;
			}
			else if (action.ToString() == "DOWN")
			{
				eq--;
			}

			this.fnSetBass(eq);
		}

		public void fnSetBalance(ushort level)
		{
			// Range 0 to 12 centred on 6, with the 128-plus form for negatives: level 2 gives -4,
			// sent as character 132. The text output is the signed value with no unit.
			if (this.valueCheck(level, (int)Balance.MAX, (int)Balance.MIN))
			{
				string val = "";
				int lev = level - (int)Balance.OFFSET;
				
				if (lev >= 0)
				{
					val = ((char)lev).ToString();
				}
				else if (lev < 0)
				{
					val = ((char)(128 + (-lev))).ToString();
				}

				_balanceLevel = level;
				_levelRequestPending["BALANCE1"] = true;
				this.queueCommand(0x01, "\u003b", val, "BALANCE");
				AnalogOutCallbackFn((ushort)AnalogJoin.BALANCE, level);
				StrOutCallbackFn((ushort)SerialJoin.BALANCE_TXT, lev.ToString());
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetBalance : Out of range");
			}
		}

		public void fnBalanceInc(SimplSharpString action)
		{
			// Blocked while BALANCE1 is pending. Steps by one and leaves fnSetBalance to reject 13
			// and the wrapped 65535.
			if (_levelRequestPending.ContainsKey("BALANCE1"))
			{
				return;
			}

			ushort level = this._balanceLevel;

			if (action.ToString() == "UP")
			{
				level++;
			}
			else if (action.ToString() == "DOWN")
			{
				level--;
			}

			this.fnSetBalance(level);
		}

		private void fnSetSyncLipSync()
		{
			// Queues a fixed RC5 code after every accepted lip sync change.
			this.queueRC5Command(0x01, "\u0010" + "2", "SyncLipSync");
		}

		public void fnSetLipSync(ushort delay)
		{
			// Accepts 0 to 250 inclusive. The device receives delay / 5 as one character, so 250
			// goes as 50. A value off the 5 step is rounded down: 7 goes as 1 and comes back from
			// feedback as 5. The unrounded delay is stored and published until the feedback timer
			// replaces it.
			if (this.valueCheck(delay, (int)LipSync.MAX, (int)LipSync.MIN))
			{
				string val = ((char)(delay / 5)).ToString();
				_lipSyncDelay = delay;
				_levelRequestPending["LIPSYNC"] = true;
				this.queueCommand(0x01, "\u0040", val, "LIPSYNC DELAY");
				AnalogOutCallbackFn((ushort)AnalogJoin.LIPSYNC, delay);
				StrOutCallbackFn((ushort)SerialJoin.LIPSYNC_TXT, delay.ToString() + "ms");
				this.fnSetSyncLipSync();
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetLipSync : Out of range");
			}
		}

		public void fnLipSyncInc(SimplSharpString action)
		{
			if (_levelRequestPending.ContainsKey("LIPSYNC"))
			{
				return;
			}

			// Steps by LipSync.INCREMENT (5). DOWN at 0 wraps and is rejected, and UP at 250 gives
			// 255 and is rejected.
			ushort delay = _lipSyncDelay;

			if (action.ToString() == "UP")
			{
				delay += (ushort)LipSync.INCREMENT;
			}
			else if (action.ToString() == "DOWN")
			{
				delay -= (ushort)LipSync.INCREMENT;
			}

			this.fnSetLipSync(delay);
		}

		public void fnSetSubWooferTrim(ushort level)
		{
			// Range 0 to 40 centred on 20, with the 128-plus encoding for negatives. The text is
			// the signed value halved by integer division, so level 15 gives -5, which is sent as
			// character 133 and shown as -2dB.
			if (this.valueCheck(level, (int)SubTrim.MAX, (int)SubTrim.MIN))
			{
				string val = "";
				int lev = level - ((int)SubTrim.OFFSET);

				if (lev >= 0)
				{
					val = ((char)lev).ToString();
				}
				else if (lev - ((int)SubTrim.OFFSET) < 0)
				{
					val = ((char)(128 + (-lev))).ToString();
				}

				_subTrimLevel = level;
				_levelRequestPending["SUBTRIM"] = true;
				this.queueCommand(0x01, "\u003f", val, "SUBWOOFER TRIM");
				AnalogOutCallbackFn((ushort)AnalogJoin.SUBWOOFER_TRIM, level);
				StrOutCallbackFn((ushort)SerialJoin.SUBWOOFER_TRIM_TXT, (lev / 2).ToString() + "dB");
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetSubWooferTrim : Out of range");
			}
		}

		public void fnSubWooferTrimInc(SimplSharpString action)
		{
			// Blocked while SUBTRIM is pending; steps by one.
			if (_levelRequestPending.ContainsKey("SUBTRIM"))
			{
				return;
			}

			ushort level = _subTrimLevel;

			if (action.ToString() == "UP")
			{
				level += 1;
			}
			else if (action.ToString() == "DOWN")
			{
				level -= 1;
			}

			this.fnSetSubWooferTrim(level);
		}

		public void fnSetSubWooferStereoTrim(ushort level)
		{
			// Uses the SubTrim limits and offset, whose numbers equal those of SubStereoTrim. The
			// encoding and text follow fnSetSubWooferTrim.
			if (this.valueCheck(level, (int)SubTrim.MAX, (int)SubTrim.MIN))
			{
				string val = "";
				int lev = level - ((int)SubTrim.OFFSET);

				if (lev >= 0)
				{
					val = ((char)lev).ToString();
				}
				else if (lev < 0)
				{
					val = ((char)(128 + (-lev))).ToString();
				}

				_subStereoTrimLevel = level;
				_levelRequestPending["SUBSTEREOTRIM"] = true;
				this.queueCommand(0x01, "\u0045", val, "SUBWOOFER STEREO TRIM");
				AnalogOutCallbackFn((ushort)AnalogJoin.SUBWOOFER_STEREO_TRIM, level);
				StrOutCallbackFn((ushort)SerialJoin.SUBWOOFER_STEREO_TRIM_TXT, (lev / 2).ToString() + "dB");
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetSubWooferStereoTrim : Out of range");
			}
		}

		public void fnSubWooferStereoTrimInc(SimplSharpString action)
		{
			// Blocked while SUBSTEREOTRIM is pending; steps by one.
			if (_levelRequestPending.ContainsKey("SUBSTEREOTRIM"))
			{
				return;
			}

			ushort level = _subStereoTrimLevel;

			if (action.ToString() == "UP")
			{
				level++;
			}
			else if (action.ToString() == "DOWN")
			{
				level--;
			}

			this.fnSetSubWooferStereoTrim(level);
		}

		public void fnCompression(SimplSharpString level)
		{
			string val = "";

			// OFF, MEDIUM and HIGH each set one of the three joins before sending. Any other text
			// sends empty data and leaves the joins unchanged.
			switch (level.ToString())
			{
				case "OFF" :
					val = "\0";
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_OFF, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_MEDIUM, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_HIGH, 0);
					break;
				case "MEDIUM" :
					val = "\u0001";
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_MEDIUM, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_HIGH, 0);
					break;
				case "HIGH" :
					val = "\u0002";
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_MEDIUM, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_HIGH, 1);
					break;
			}

			this.queueCommand(0x01, "\u0041", val, "COMPRESSION");
		}

		public void fnInputType(SimplSharpString input)
		{
			string val = "";
			// ANALOGUE, DIGITAL and HDMI send 0, 1 and 2 and set the matching join. Any other text
			// sends empty data and sets no join.
			switch (input.ToString())
			{
				case "ANALOGUE" :
					val = "\0";
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_ANALOGUE, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_DIGITAL, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_HDMI, 0);
					break;
				case "DIGITAL" :
					val = "\u0001";
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_ANALOGUE, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_DIGITAL, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_HDMI, 0);
					break;
				case "HDMI" :
					val = "\u0002";
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_ANALOGUE, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_DIGITAL, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_HDMI, 1);
					break;
			}

			this.queueCommand(0x01, "\u000b", val, "SET AUDIO INPUT");
		}

		public void fnDolbyVolume(SimplSharpString action)
		{
			string val = "";
			// TOGGLE flips _dolbyVolumeOn. Text other than OFF, ON and TOGGLE sends empty data
			// without touching the state or the joins.
			switch (action.ToString())
			{
				case "OFF" :
					val = "\0";
					_dolbyVolumeOn = false;
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_OFF, 1);
					break;
				case "ON" :
					val = "\u0001";
					_dolbyVolumeOn = true;
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_ON, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_OFF, 0);
					break;
				case "TOGGLE" :
					if (_dolbyVolumeOn == false)
					{
						val = "\u0001";
						_dolbyVolumeOn = true;
						DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_ON, 1);
						DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_OFF, 0);
					}
					else
					{
						val = "\0";
						_dolbyVolumeOn = false;
						DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_ON, 0);
						DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_OFF, 1);
					}
					break;
			}

			this.queueCommand(0x01, "\u0038", val, "DOLBY VOLUME");
		}

		public void fnSetDolbyLeveller(ushort level)
		{
			// Accepts 0 to 10 inclusive and sends the raw value; sending any level also drops the
			// OFF flag. No pending key is set, so steps never wait for feedback.
			if (this.valueCheck(level, (int)DolbyLeveller.MAX, (int)DolbyLeveller.MIN))
			{
				string val = ((char)level).ToString();

				this.queueCommand(0x01, "\u0039", val, "DOLBY LEVELLER");
				_dolbyLevellerSetting = level;
				DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_LEVELLER_IS_OFF, 0);
				AnalogOutCallbackFn((ushort)AnalogJoin.DOLBY_LEVELLER, level);
				StrOutCallbackFn((ushort)SerialJoin.DOLBY_LEVELLER_TXT, level.ToString());
			}
			else
			{
				Janus.Debug.Debug.ConsoleOut("fnSetDolbyLeveller : Out of range");
			}
		}

		public void fnDolbyLeveller(SimplSharpString action)
		{
			// OFF sends the single character 0xFF, which handleDolbyLevellerFB also treats as off.
			// OFF leaves _dolbyLevellerSetting as it was, so a later UP or DOWN resumes from the
			// last level. DOWN at 0 wraps and is rejected.
			ushort level = _dolbyLevellerSetting;

			switch (action.ToString())
			{
				case "UP" :
					level++;
					this.fnSetDolbyLeveller(level);
					break;
				case "DOWN" :
					level--;
					this.fnSetDolbyLeveller(level);
					break;
				case "OFF" :
					this.queueCommand(0x01, "\u0039", "\u00ff", "DOLBY LEVELLER");
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_LEVELLER_IS_OFF, 1);
					StrOutCallbackFn((ushort)SerialJoin.DOLBY_LEVELLER_TXT, "OFF");
					break;
			}
		}

		public void fnSetRoomEqMode(ushort mode)
		{
			// Values 1 to 3 are kept. 0 and anything above 3 become 0, which is sent and shown as
			// OFF. For example, mode 2 shows EQ2, and mode 7 sends 0 and shows OFF.
			if (mode == 0 || mode > 3)
			{
				mode = 0;
				_roomEqMode = 0;
			}
			else
			{
				_roomEqMode = mode;
			}

			string val = ((char)mode).ToString();
			this.queueCommand(0x01, "\u0037", val, "ROOMEQ");
			AnalogOutCallbackFn((ushort)AnalogJoin.ROOM_EQ_MODE, _roomEqMode);
			StrOutCallbackFn((ushort)SerialJoin.ROOM_EQ_TXT, (_roomEqMode == 0) ? "OFF" : ("EQ" + _roomEqMode));
		}

		public void fnModeRC5Command(ushort zone, SimplSharpString command)
		{
			// Sends the RC5 mode command, then asks for both decode modes so the joins update
			// without waiting for Poll.
			this.fnRC5Command(zone, command);
		
			this.queueCommand(0x01, "\u0010", "\u00f0", "GET_2CH_MODE");
			this.queueCommand(0x01, "\u0011", "\u00f0", "GET_MCH_MODE");
		}

		public void fnIMAX(SimplSharpString action)
		{
			string val = "";
			// The values sent here are 0xF2, 0xF3 and 0xF1, while handleIMAXFB reads back 0, 1 and
			// 2. The joins are set from the request here and from the reply there.
			switch (action.ToString())
			{
				case "ON" :
					val = "\u00f2";
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_ON, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_AUTO, 0);
					break;
				case "OFF" :
					val = "\u00f3";
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_OFF, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_AUTO, 0);
					break;
				case "AUTO" :
					val = "\u00f1";
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_AUTO, 1);
					break;
			}

			this.queueCommand(0x01, "\u000c", val, "IMAX ENHANCED");
		}

		private void handlePowerFB(ushort zone, string data)
		{
			// Only the bytes 0 and 1 change a zone's state. Any other payload leaves the state as
			// it is.
			if (zone == 0x01)
			{
				switch (data)
				{
					case "\0" :
						this._z1PowerOn = false;
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_ON, 0);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_OFF, 1);
						break;
					case "\u0001" :
						this._z1PowerOn = true;
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_ON, 1);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_OFF, 0);
						break;
				}
			}
			else if (zone == 0x02)
			{
				switch (data)
				{
					case "\0" :
						this._z2PowerOn = false;
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_IS_ON, 0);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_IS_OFF, 1);
						break;
					case "\u0001" :
						this._z2PowerOn = true;
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_IS_ON, 1);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_IS_OFF, 0);
						break;
				}
			}

			// Evaluated after every power reply, even one with an unlisted zone or payload. The
			// unit counts as on when either zone is on.
			if (!_z2PowerOn && !_z1PowerOn)
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_OFF, 1);
				DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_ON, 0);
			}
			else
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_ON, 1);
				DigitalOutCallbackFn((ushort)DigitalJoin.UNIT_IS_OFF, 0);
			}
		}

		private void handleFMGenreFB(string data)
		{
			StrOutCallbackFn((ushort)SerialJoin.FM_GENRE, data);
		}

		private void handleSoftwareVerFB(string data)
		{
			// Skips the first payload character and joins the next two as numbers, so bytes 1 and
			// 4 give "1.4". The payload needs at least three characters, and a character above 255
			// makes Convert.ToByte throw OverflowException.
			int b1 = Convert.ToByte(data[1]);
			int b2 = Convert.ToByte(data[2]);

			string s = b1.ToString() + "." + b2.ToString();

			StrOutCallbackFn((ushort)SerialJoin.SOFTWARE_VERSION, s);
		}

		private void handleSourceFB(ushort zone, string data)
		{
			// Maps the one-byte payload to a table key, so an unlisted byte gives an empty source,
			// empty text and every flag at 0. It then handles any pending fnSetInput target,
			// publishes the text with the zone prefix removed, sets the flags and records whether
			// the source changed.
			string source = "";

			bool hasChanged = false;
			string trimmedSource = "";

			if (zone == 0x01)
			{
				switch (data)
				{
					case "\u0001" :
						source = "ZONE 1 CD";
						break;
					case "\u0002" :
						source = "ZONE 1 BD";
						break;
					case "\u0003" :
						source = "ZONE 1 AV";
						break;
					case "\u0004" :
						source = "ZONE 1 SAT";
						break;
					case "\u0005" :
						source = "ZONE 1 PVR";
						break;
					case "\u0006" :
						source = "ZONE 1 UHD";
						break;
					case "\u0008" :
						source = "ZONE 1 AUX";
						break;
					case "\u0009" :
						source = "ZONE 1 DISPLAY";
						break;
					case "\u000b" :
						source = "ZONE 1 FM";
						break;
					case "\u000c" :
						source = "ZONE 1 DAB";
						break;
					case "\u000e" :
						source = "ZONE 1 NET";
						break;
					case "\u0010" :
						source = "ZONE 1 STB";
						break;
					case "\u0011" :
						source = "ZONE 1 GAME";
						break;
					case "\u0012" :
						source = "ZONE 1 BLUETOOTH";
						break;
				}

				// A mismatch restarts the repeating resend timer, so retries go on until a reply
				// matches; a match clears the target and stops retrying. With no target set,
				// replies never start the timer.
				if (_zone1TargetSource != "")
				{
					if (_zone1TargetSource != source)
					{
						_zone1SourceTimer.Stop();
						_zone1SourceTimer.CreateTimerWithRepeat(1000, 2000);
					}
					else
					{
						_zone1TargetSource = "";
						_zone1SourceTimer.Stop();
					}
				}

				// For example, "ZONE 1 NET" is published as "NET".
				trimmedSource = source.Replace("ZONE 1 ", "");

				StrOutCallbackFn((ushort)SerialJoin.ZONE1_CURRENT_SOURCE, trimmedSource);

				foreach (KeyValuePair<string, DigitalJoin> entry in ZONE_1_SOURCE_FB)
				{
					ushort val = (ushort)((source == entry.Key) ? 1 : 0);
					DigitalOutCallbackFn((ushort)entry.Value, val);
				}

				// Only a real change sets hasChanged, so repeated polls of the same source do not
				// restart the metadata timers.
				if (this._zone1CurrentSource != source)
				{
					hasChanged = true;
					this._zone1CurrentSource = source;
				}
			}
			else
			{
				switch (data)
				{
					case "\0":
						source = "ZONE 2 FOLLOW ZONE 1";
						break;
					case "\u0001" :
						source = "ZONE 2 CD";
						break;
					case "\u0002" :
						source = "ZONE 2 BD";
						break;
					case "\u0003" :
						source = "ZONE 2 AV";
						break;
					case "\u0004" :
						source = "ZONE 2 SAT";
						break;
					case "\u0005" :
						source = "ZONE 2 PVR";
						break;
					case "\u0006" :
						source = "ZONE 2 UHD";
						break;
					case "\u0008" :
						source = "ZONE 2 AUX";
						break;
					case "\u000b" :
						source = "ZONE 2 FM";
						break;
					case "\u000c" :
						source = "ZONE 2 DAB";
						break;
					case "\u000e" :
						source = "ZONE 2 NET";
						break;
					case "\u0010" :
						source = "ZONE 2 STB";
						break;
					case "\u0011" :
						source = "ZONE 2 GAME";
						break;
					case "\u0012" :
						source = "ZONE 2 BLUETOOTH";
						break;
				}

				trimmedSource = source.Replace("ZONE 2 ", "");

				StrOutCallbackFn((ushort)SerialJoin.ZONE2_CURRENT_SOURCE, trimmedSource);

				foreach (KeyValuePair<string, DigitalJoin> entry in ZONE_2_SOURCE_FB)
				{
					ushort val = (ushort)((source == entry.Key) ? 1 : 0);
					this.DigitalOutCallbackFn((ushort)entry.Value, val);
				}

				if (_zone2TargetSource != "")
				{
					if (_zone2TargetSource != source)
					{
						_zone2SourceTimer.Stop();
						_zone2SourceTimer.CreateTimerWithRepeat(1000, 2000);
					}
					else
					{
						_zone2TargetSource = "";
						_zone2SourceTimer.Stop();
					}
				}

				if (_zone2CurrentSource != source)
				{
					hasChanged = true;
					this._zone2CurrentSource = source;
				}
			}

			// Per-source metadata polling runs only when limitPoll is 0 and a zone's source has
			// actually changed. The substring checks look at both zones, so a poll timer keeps
			// running while either zone uses that source.
			if (hasChanged && limitPoll == 0)
			{
				if (_zone1CurrentSource.Contains("BLUETOOTH") || _zone2CurrentSource.Contains("BLUETOOTH"))
				{
					_bluetoothPollTimer.CreateTimerWithRepeat(5000, 10000);
				}
				else
				{
					_bluetoothPollTimer.Stop();
				}

				if (_zone1CurrentSource.Contains("FM") || _zone2CurrentSource.Contains("FM"))
				{
					_fmPollTimer.CreateTimerWithRepeat(5000, 10000);
				}
				else
				{
					_fmPollTimer.Stop();
				}

				if (_zone1CurrentSource.Contains("DAB") || _zone2CurrentSource.Contains("DAB"))
				{
					_dabPollTimer.CreateTimerWithRepeat(5000, 10000);
				}
				else
				{
					_dabPollTimer.Stop();
				}

				if (_zone1CurrentSource.Contains("NET") || _zone2CurrentSource.Contains("NET"))
				{
					_netPollTimer.CreateTimerWithRepeat(5000, 10000);
				}
				else
				{
					_netPollTimer.Stop();
				}
			}
		}

		private void _onZone1ResendSource(AsyncTimer firedBy)
		{
			// Stops the repeating timer before resending. The source reply that follows restarts
			// it if the zone still differs from the target.
			_zone1SourceTimer.Stop();
			fnRC5Command(0x01, this._zone1TargetSource);
			queueCommand(0x01, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE1");
		}

		private void _onZone2ResendSource(AsyncTimer firedBy)
		{
			_zone2SourceTimer.Stop();
			fnRC5Command(0x02, this._zone2TargetSource);
			queueCommand(0x02, "\u001d", "\u00f0", "REQUEST_CURRENT_SOURCE_ZONE2");
		}

		private void _onSendNetStatus(AsyncTimer firedBy)
		{
			// Requests six now-playing fields with data 0xF0 to 0xF5, plus the transport state.
			// handleNowPlayingFB sorts the replies by the tag text or by the matching character.
			this.queueCommand(0x01, "\u0064", "\u00f0", "NET TITLE");
			this.queueCommand(0x01, "\u0064", "\u00f1", "NET ARTIST");
			this.queueCommand(0x01, "\u0064", "\u00f2", "NET ALBUM");
			this.queueCommand(0x01, "\u0064", "\u00f3", "NET APPLICATION");
			this.queueCommand(0x01, "\u0064", "\u00f4", "NET SAMPLE RATE");
			this.queueCommand(0x01, "\u0064", "\u00f5", "NET AUDIO ENCODER");
			this.queueCommand(0x01, "\u001c", "\u00f0", "TRANSPORT REQUEST");
		}

		private void _onSendDABStatus(AsyncTimer firedBy)
		{
			// Each DAB reply is published as received by its own handler.
			this.queueCommand(0x01, "\u0018", "\u00f0", "REQUEST_DAB_STATION");
			this.queueCommand(0x01, "\u0019", "\u00f0", "REQUEST_DAB_CATEGORY");
			this.queueCommand(0x01, "\u001a", "\u00f0", "REQUEST_DAB_INFO");
		}

		private void _onSendFMStatus(AsyncTimer firedBy)
		{
			// The FM genre, RDS and frequency replies are handled by handleFMGenreFB, handleRDSFB
			// and handleFMFreqFB.
			this.queueCommand(0x01, "\u0003", "\u00f0", "REQUEST_FM_GENRE");
			this.queueCommand(0x01, "\u0012", "\u00f0", "REQUEST_FM_RDS");
			this.queueCommand(0x01, "\u0016", "\u00f0", "REQUEST_FM_FREQ");
		}

		private void _onSendBluetoothStatus(AsyncTimer firedBy)
		{
			this.queueCommand(0x01, "P", "\u00f0", "REQUEST_BLUETOOTH_STATUS");
		}

		private void handleAudioInputFB(string data)
		{
			// Payloads other than 0, 1 and 2 leave the three joins unchanged.
			switch (data)
			{
				case "\0" :
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_ANALOGUE, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_DIGITAL, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_HDMI, 0);
					break;
				case "\u0001" :
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_ANALOGUE, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_DIGITAL, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_HDMI, 0);
					break;
				case "\u0002" :
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_ANALOGUE, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_DIGITAL, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.INPUT_IS_HDMI, 1);
					break;
			}
		}

		private void handleVolumeFB(ushort zone, string data)
		{
			// Releases the VOL step block at once but defers publishing. Each reply overwrites the
			// stored value and restarts a 2000 one-shot timer, so a burst of replies shows only
			// the last value, once the timer fires.
			_levelRequestPending.Remove("VOL" + zone);

			if (zone == 0x01)
			{
				_masterVol1FB = Convert.ToByte(data[0]);
				_volZone1Timer.Stop();
				_volZone1Timer.CreateTimer(2000);
			}
			else
			{
				_masterVol2FB = Convert.ToByte(data[0]);
				_volZone2Timer.Stop();
				_volZone2Timer.CreateTimer(2000);
			}
		}

		private void _onSendZone1VolFB(AsyncTimer firedBy)
		{
			// Takes the confirmed value as the new step base and publishes it with a '%' suffix.
			_volZone1Timer.Stop();
			StrOutCallbackFn((ushort)SerialJoin.ZONE1_VOLUME_TXT, _masterVol1FB.ToString() + "%");
			_masterVol1 = _masterVol1FB;
			AnalogOutCallbackFn((ushort)AnalogJoin.ZONE1_VOLUME, _masterVol1FB);
		}

		private void _onSendZone2VolFB(AsyncTimer firedBy)
		{
			_volZone2Timer.Stop();
			StrOutCallbackFn((ushort)SerialJoin.ZONE2_VOLUME_TXT, _masterVol2FB.ToString() + "%");
			_masterVol2 = _masterVol2FB;
			AnalogOutCallbackFn((ushort)AnalogJoin.ZONE2_VOLUME, _masterVol2FB);
		}

		private void handleMuteFB(ushort zone, string data)
		{
			// A zero byte sets MUTE_IS_ON and 1 sets MUTE_IS_OFF. The stored state follows so that
			// fnMute toggles from it. Other payloads change nothing.
			if (zone == 0x01)
			{
				switch (data)
				{
					case "\0":
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_ON, 1);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_OFF, 0);
						_z1MuteState = true;
						break;
					case "\u0001":
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_ON, 0);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_MUTE_IS_OFF, 1);
						_z1MuteState = false;
						break;
				}
			}
			else if (zone == 0x02)
			{
				switch (data)
				{
					case "\0":
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_ON, 1);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_OFF, 0);
						_z2MuteState = true;
						break;
					case "\u0001":
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_ON, 0);
						DigitalOutCallbackFn((ushort)DigitalJoin.ZONE2_MUTE_IS_OFF, 1);
						_z2MuteState = false;
						break;
				}
			}
		}

		private void handleDirectModeFB(string data)
		{
			switch (data)
			{
				case "\0":
					DigitalOutCallbackFn((ushort)DigitalJoin.DIRECT_MODE_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.DIRECT_MODE_IS_OFF, 1);
					break;
				case "\u0001":
					DigitalOutCallbackFn((ushort)DigitalJoin.DIRECT_MODE_IS_ON, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.DIRECT_MODE_IS_OFF, 0);
					break;
			}
		}

		private void handleRDSFB(string data)
		{
			StrOutCallbackFn((ushort)SerialJoin.FM_RDS, data);
		}

		private void handleRadioPresetDetailsFB(string data)
		{
			// The payload is the preset number, the type, then the name. Types 1 and 2 publish FM,
			// type 3 publishes DAB and other types publish no type. The name, from the third
			// character on, is sent for that preset index in every case.
			char type = data[1];

			switch (type.ToString())
			{
				case "\u0001":
				case "\u0002":
					StrOutArrayCallbackFn((ushort)SerialArrayJoin.RADIO_PRESET_TYPE, Convert.ToUInt16(data[0]), "FM");
					break;
				case "\u0003":
					StrOutArrayCallbackFn((ushort)SerialArrayJoin.RADIO_PRESET_TYPE, Convert.ToUInt16(data[0]), "DAB");
					break;
			}

			StrOutArrayCallbackFn((ushort)SerialArrayJoin.RADIO_PRESET_NAME, Convert.ToUInt16(data[0]), data.Substring(2));
		}

		private void handleDecodeModeStereo(char data)
		{
			// Maps device codes to DecodeMode values. Codes 0x03 and 0x0a both give DTS_NEURAL_X,
			// 0x04 and 0x06 both give DOLBY_SURROUND, and codes not listed, such as 0x05, publish
			// nothing.
			ushort modeVal = Convert.ToUInt16(data);

			switch (modeVal) {
				case 0x01 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.STEREO);
					break;
				case 0x02 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.MULTI_CHANNEL);
					break;
				case 0x03 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.DTS_NEURAL_X);
					break;
				case 0x04 :
				case 0x06 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.DOLBY_SURROUND);
					break;
				case 0x07 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.NEO_6_CINEMA);
					break;
				case 0x08 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.NEO_6_MUSIC);
					break;
				case 0x09 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.FIVE_SEVEN_CH_STEREO);
					break;
				case 0x0a :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.DTS_NEURAL_X);
					break;
				case 0x0b :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.RESERVED);
					break;
				case 0x0c :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.DTS_VIRTUAL_X);
					break;
				case 0x0d :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.DOLBY_VIRTUAL_HEIGHT);
					break;
				case 0x0e :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.AURO_NATIVE);
					break;
				case 0x0f :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.AURO_MATIC_3D);
					break;
				case 0x10 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_STEREO, (ushort)DecodeMode.AURO_2D);
					break;
			}
		}

		private void handleDecodeModeMultiChannel(char data)
		{
			// Uses the same mapping as handleDecodeModeStereo but publishes on the multi-channel
			// join.
			ushort modeVal = Convert.ToUInt16(data);

			switch (modeVal) {
				case 0x01 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.STEREO);
					break;
				case 0x02 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.MULTI_CHANNEL);
					break;
				case 0x03 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.DTS_NEURAL_X);
					break;
				case 0x04 :
				case 0x06 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.DOLBY_SURROUND);
					break;
				case 0x07 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.NEO_6_CINEMA);
					break;
				case 0x08 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.NEO_6_MUSIC);
					break;
				case 0x09 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.FIVE_SEVEN_CH_STEREO);
					break;
				case 0x0a :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.DTS_NEURAL_X);
					break;
				case 0x0b :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.RESERVED);
					break;
				case 0x0c :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.DTS_VIRTUAL_X);
					break;
				case 0x0d :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.DOLBY_VIRTUAL_HEIGHT);
					break;
				case 0x0e :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.AURO_NATIVE);
					break;
				case 0x0f :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.AURO_MATIC_3D);
					break;
				case 0x10 :
					AnalogOutCallbackFn((ushort)AnalogJoin.DECODE_MODE_MULTI_CHANNEL, (ushort)DecodeMode.AURO_2D);
					break;
			}
		}

		private void handleAudioFormat(char data)
		{
			// Only the listed codes count as stereo. Every other value, including unknown ones,
			// sets the multi-channel flag.
			ushort modeVal = Convert.ToUInt16(data);
			DBG.i("handleAudioFormat : " + modeVal);
			switch (modeVal)
			{
				// 2.0 modes
				case 0x02:
				case 0x0e:
				case 0x0f:
				// 2.1 modes
				case 0x20:
				case 0x21:
				case 0x2a:
					DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_STEREO, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_MULTI_CHAN, 0);
					break;
				default :
					DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_STEREO, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.ZONE1_IS_MULTI_CHAN, 1);
					break;
			}
		}

		private void handleFMFreqFB(string data)
		{
			// Joins the first two characters as decimal numbers, so 98 and 5 give "98.5". The
			// payload needs two characters.
			int b1 = Convert.ToInt32(data[0]);
			int b2 = Convert.ToInt32(data[1]);

			string s = b1.ToString() + "." + b2.ToString();

			StrOutCallbackFn((ushort)SerialJoin.FM_FREQUENCY, s);
		}

		private void handleDABStationFB(string data)
		{
			StrOutCallbackFn((ushort)SerialJoin.DAB_STATION, data);
		}

		private void handleDABTypeFB(string data)
		{
			// The category and info replies go out on the two DAB meta lines as received.
			StrOutCallbackFn((ushort)SerialJoin.DAB_METALINE1, data);
		}

		private void handleDABInfoFB(string data)
		{
			StrOutCallbackFn((ushort)SerialJoin.DAB_METALINE2, data);
		}

		private void handleRoomEqFB(char mode)
		{
			// Values above 3 fall back to 0 (OFF), matching the clamp in fnSetRoomEqMode.
			_roomEqMode = Convert.ToUInt16(mode);
			if (_roomEqMode > 3)
			{
				_roomEqMode = 0;
			}

			AnalogOutCallbackFn((ushort)AnalogJoin.ROOM_EQ_MODE, _roomEqMode);
			StrOutCallbackFn((ushort)SerialJoin.ROOM_EQ_TXT, (_roomEqMode == 0)?"OFF":("EQ" + _roomEqMode));
		}

		private void handleIMAXFB(string data)
		{
			// Reply values 0, 1 and 2 map to OFF, ON and AUTO; other values change nothing.
			switch (data)
			{
				case "\0":
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_OFF, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_AUTO, 0);
					break;
				case "\u0001":
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_ON, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_AUTO, 0);
					break;
				case "\u0002" :
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.IMAX_ENHANCED_IS_AUTO, 1);
					break;
			}
		}

		private void handleTrebleFB(char data)
		{
			// Reverses the fnSetTreble encoding: 0 to 12 are positive steps, and larger values are
			// 128 plus a negative magnitude. For example, 3 gives 15 and 131 gives 12 - 3 = 9.
			// Publishing waits for the timer, but the TREBLE1 block is released now.
			ushort eqVal = Convert.ToUInt16(data);

			if (eqVal <= 12)
			{
				_trebleFB = (ushort)(eqVal + (int)Treble.OFFSET);
			}
			else
			{
				_trebleFB = (ushort)((int)Treble.OFFSET - (eqVal - 128));
			}

			_trebleTimer.Stop();
			_trebleTimer.CreateTimer(2000);
			_levelRequestPending.Remove("TREBLE1");
		}

		private void _onSendTrebleFB(AsyncTimer firedBy)
		{
			// Makes the confirmed value the step base and publishes it in dB relative to the
			// offset, so 9 shows -3dB.
			_trebleEQ = _trebleFB;
			StrOutCallbackFn((ushort)SerialJoin.TREBLE_TXT, (_trebleEQ - (int)Treble.OFFSET).ToString() + "dB");
			AnalogOutCallbackFn((ushort)AnalogJoin.TREBLE, _trebleEQ);
		}

		private void handleBassFB(char data)
		{
			// Same decoding as handleTrebleFB, using the bass offset and releasing BASS1.
			ushort eqVal = Convert.ToUInt16(data);

			if (eqVal <= 12) {
				_bassFB = (ushort)(eqVal + (int)Bass.OFFSET);
			} else {
				_bassFB = (ushort)((int)Bass.OFFSET - (eqVal - 128));
			}

			_bassTimer.Stop();
			_bassTimer.CreateTimer(2000);
			_levelRequestPending.Remove("BASS1");
		}

		private void _onSendBassFB(AsyncTimer firedBy)
		{
			_bassEQ = _bassFB;
			StrOutCallbackFn((ushort)SerialJoin.BASS_TXT, (_bassEQ - (int)Bass.OFFSET).ToString() + "dB");
			AnalogOutCallbackFn((ushort)AnalogJoin.BASS, _bassEQ);
		}

		private void handleDolbyVolFB(string data)
		{
			switch (data)
			{
				case "\0":
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_ON, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_OFF, 1);
					break;
				case "\u0001":
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_ON, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_VOLUME_IS_OFF, 0);
					break;
			}
		}

		private void handleDolbyLevellerFB(string data)
		{
			// The single character 0xFF means off and returns before the timer, so
			// _dolbyLevellerSetting keeps the last level. Other replies are stored and published
			// after the timer; a character above 255 would make Convert.ToByte throw.
			if (data == "ÿ")
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_LEVELLER_IS_OFF, 1);
				return;
			}

			_dolbyLevellerFB = Convert.ToByte(data[0]);

			_dolbyLevellerTimer.Stop();
			_dolbyLevellerTimer.CreateTimer(2000);
		}

		private void _onSendDolbyLevellerFB(AsyncTimer firedBy)
		{
			// Publishing a level also clears DOLBY_LEVELLER_IS_OFF.
			_dolbyLevellerSetting = _dolbyLevellerFB;
			StrOutCallbackFn((ushort)SerialJoin.DOLBY_LEVELLER_TXT, _dolbyLevellerSetting.ToString());
			AnalogOutCallbackFn((ushort)AnalogJoin.DOLBY_LEVELLER, _dolbyLevellerSetting);
			DigitalOutCallbackFn((ushort)DigitalJoin.DOLBY_LEVELLER_IS_OFF, 0);
		}

		private void handleBalanceFB(char data)
		{
			// Same decoding with the balance threshold of 6, so 132 gives 6 - 4 = 2.
			ushort eqVal = Convert.ToUInt16(data);
			if (eqVal <= 6) {
				_balanceFB = (ushort)(eqVal + (int)Balance.OFFSET);
			} else {
				_balanceFB = (ushort)((int)Balance.OFFSET - (eqVal - 128));
			}

			_balanceTimer.Stop();
			_balanceTimer.CreateTimer(2000);
			_levelRequestPending.Remove("BALANCE1");
		}

		private void _onSendBalanceFB(AsyncTimer firedBy)
		{
			_balanceLevel = _balanceFB;
			StrOutCallbackFn((ushort)SerialJoin.BALANCE_TXT, (_balanceLevel - (int)Balance.OFFSET).ToString());
			AnalogOutCallbackFn((ushort)AnalogJoin.BALANCE, _balanceLevel);
		}

		private void handleSubTrimFB(char data)
		{
			// Threshold 20 for the sub trim range, so 5 gives 25 and 133 gives 20 - 5 = 15.
			ushort val = Convert.ToUInt16(data);

			if (val <= 20)
			{
				_subTrimFB = (ushort)(val + (int)SubTrim.OFFSET);
			}
			else
			{
				_subTrimFB = (ushort)((int)SubTrim.OFFSET - (val - 128));
			}

			_subTrimTimer.Stop();
			_subTrimTimer.CreateTimer(2000);
			_levelRequestPending.Remove("SUBTRIM");
		}

		private void _onSendSubTrimFB(AsyncTimer firedBy)
		{
			_subTrimLevel = _subTrimFB;
			// The text uses the halved signed value, as fnSetSubWooferTrim does, so 15 shows -2dB.
			StrOutCallbackFn((ushort)SerialJoin.SUBWOOFER_TRIM_TXT, ((_subTrimLevel - (int)SubTrim.OFFSET) / 2).ToString() + "dB");
			AnalogOutCallbackFn((ushort)AnalogJoin.SUBWOOFER_TRIM, _subTrimLevel);
		}

		private void handleLipSyncFB(char data)
		{
			// Scales the reply by 5 to get milliseconds, the inverse of fnSetLipSync.
			_lipSyncFB = (ushort)(Convert.ToUInt16(data) * 5);
			
			_lipSyncTimer.Stop();
			_lipSyncTimer.CreateTimer(2000);
			_levelRequestPending.Remove("LIPSYNC");
		}

		private void _onSendLipSyncFB(AsyncTimer firedBy)
		{
			_lipSyncDelay = _lipSyncFB;
			StrOutCallbackFn((ushort)SerialJoin.LIPSYNC_TXT, _lipSyncDelay.ToString() + "ms");
			AnalogOutCallbackFn((ushort)AnalogJoin.LIPSYNC, _lipSyncDelay);
		}

		private void handleCompressionFB(string data)
		{
			switch (data)
			{
				case "\0":
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_OFF, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_MEDIUM, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_HIGH, 0);
					break;
				case "\u0001":
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_MEDIUM, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_HIGH, 0);
					break;
				case "\u0002" :
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_OFF, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_MEDIUM, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.COMPRESSION_HIGH, 1);
					break;
			}
		}

		private void handleSubStereoTrimFB(char data)
		{
			// Same decoding as handleSubTrimFB, but the result is stored for the stereo trim and
			// releases SUBSTEREOTRIM.
			ushort val = Convert.ToUInt16(data);

			if (val <= 20)
			{
				_subStereoTrimFB = (ushort)(val + (int)SubTrim.OFFSET);
			}
			else
			{
				_subStereoTrimFB = (ushort)((int)SubTrim.OFFSET - (val - 128));
			}

			_subStereoTrimTimer.Stop();
			_subStereoTrimTimer.CreateTimer(2000);
			_levelRequestPending.Remove("SUBSTEREOTRIM");
		}

		private void _onSendSubStereoTrimFB(AsyncTimer firedBy)
		{
			_subStereoTrimLevel = _subStereoTrimFB;
			StrOutCallbackFn((ushort)SerialJoin.SUBWOOFER_STEREO_TRIM_TXT, ((_subStereoTrimLevel - (int)SubTrim.OFFSET) / 2).ToString() + "dB");
			AnalogOutCallbackFn((ushort)AnalogJoin.SUBWOOFER_STEREO_TRIM, _subStereoTrimLevel);
		}

		private void DABScanningFB(string data)
		{
			// A first character of 0xFF raises DAB_SCANNING and starts a 60000 fallback timer that
			// clears it. Any other first character clears the join at once. An empty payload
			// throws.
			if (data[0].ToString() == "ÿ")
			{
				_dabScanningTimer.Stop();
				_dabScanningTimer.CreateTimer(60000);
				DigitalOutCallbackFn((ushort)DigitalJoin.DAB_SCANNING, 1);
			} else {
				DigitalOutCallbackFn((ushort)DigitalJoin.DAB_SCANNING, 0);
			}
		}

		private void _onCancelDABScanning(AsyncTimer firedBy)
		{
			DigitalOutCallbackFn((ushort)DigitalJoin.DAB_SCANNING, 0);
		}

		private void bluetoothStatusFB(string data)
		{
			// A zero first character means not connected and anything else means connected. The
			// rest of the payload is the track text, which is empty when only the status byte
			// arrives.
			if (data[0].ToString() == "\0")
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.BT_CONNECTED, 0);
			}
			else
			{
				DigitalOutCallbackFn((ushort)DigitalJoin.BT_CONNECTED, 1);
			}
			StrOutCallbackFn((ushort)SerialJoin.BT_TRACK, data.Substring(1));
		}

		private void handleNowPlayingFB(string data, string tag)
		{
			// An empty payload gives 0 here, so the range check fails and nothing is stripped.
			byte dataFirstByte = (data.Length > 0) ? Convert.ToByte(data[0]) : (byte)0;
			// Newer firmware revisions have a "Character Line Feature Update" where it was discovered that the
			// first character of the Track Title / NET Artist / NET Album.... was returned as the string tag. Even if
			// the tag supplied in the request command is not empty. This does not occur in older firmware revisions.
			//
			// The bug in newer firmware sometimes looks like this:
			//     "data": "第二章 　11日　1/1ñ第二章 　11日　1/1",
			//     "tag": "ñ"
			// The correct data isn't available at all in this response instance.
			//
			// However, the next response instance behavior matches the expected to it does appear usable.:
			//    "data": "第二章 　11日　1/1ð第二章 　11日　1/1",
			//    "tag": "ð"
			//
			// Previous firmware versions behave like this:
			//    "data": "ñ第二章 　11日　1/1ñ第二章 　11日　1/1",
			//    "tag": "" // empty tag supplied in the request
			//
			// The first character of the tag occurs in the payload seems to be in the 240 -> 245 range
			// we'll check for this range in the data payload. And adjust the returned data and tag accordingly.
			if (dataFirstByte >= 240 && dataFirstByte <= 245)
			{
				// populate tag from the data's first character if not already provided in the request.
				if (tag == null || tag.Length == 0)
				{
					tag = data.Substring(0, 1);
				}
				// remove the first character of the data
				data = data.Substring(1);
			}

			// Both the queue tag text and the one-character tag from the payload are accepted. For
			// example, data 0xF1 followed by "Song" with an empty tag becomes tag 0xF1 and data
			// "Song", published as NET_ARTIST. A tag that matches neither is only logged.
			switch (tag)
			{
				case "NET TITLE":
				case "\u00f0":
					StrOutCallbackFn((ushort)SerialJoin.NET_TITLE, data);
					break;
				case "NET ARTIST":
				case "\u00f1":
					StrOutCallbackFn((ushort)SerialJoin.NET_ARTIST, data);
					break;
				case "NET ALBUM":
				case "\u00f2":
					StrOutCallbackFn((ushort)SerialJoin.NET_ALBUM, data);
					break;
				case "NET APPLICATION":
				case "\u00f3":
					StrOutCallbackFn((ushort)SerialJoin.NET_APPLICATION, data);
					break;
				case "NET SAMPLE RATE":
				case "\u00f4":
					StrOutCallbackFn((ushort)SerialJoin.NET_SAMPLE_RATE, data);
					break;
				case "NET AUDIO ENCODER":
				case "\u00f5":
					StrOutCallbackFn((ushort)SerialJoin.NET_AUDIO_ENCODER, data);
					break;
				default :
					DBG.d("Unknown NP feedback: " + data);
					break;
			}
		}

		private void handleTransportStatus(string data)
		{
			// Values 0 to 3 select STOPPED, TRANSITIONING, PLAYING or PAUSED, and the other three
			// joins are cleared each time.
			switch (data)
			{
				case "\0":
					DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
					break;
				case "\u0001" :
					DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
					break;
				case "\u0002" :
					DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 0);
					break;
				case "\u0003" :
					DigitalOutCallbackFn((ushort)DigitalJoin.STOPPED, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.TRANSITIONING, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.PLAYING, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.PAUSED, 1);
					break;
			}
		}

		private void handleInputConfig(string data)
		{
			// Takes single fields at the fixed positions 9, 13, 14, 15, 17, 18, 21 and 23 and
			// feeds each to its own handler, so the payload must have at least 24 characters.
			// Through those handlers, one reply also releases the LIPSYNC, BASS1, TREBLE1 and
			// SUBSTEREOTRIM blocks. Sub trim and balance are not read from this reply.
			this.handleLipSyncFB(data[9]);
			this.handleBassFB(data[13]);
			this.handleTrebleFB(data[14]);
			this.handleRoomEqFB(data[15]);
			this.handleDolbyVolFB(data[17].ToString());
			this.handleDolbyLevellerFB(data[18].ToString());
			this.handleSubStereoTrimFB(data[21]);
			this.handleAudioInputFB(data[23].ToString());
		}

		private void handleHDMIOutputFB(string data)
		{
			// Reply values 2, 3 and 4 select output 1, output 2 or both; other values change
			// nothing.
			switch (data)
			{
				case "\u0002":
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_1, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_2, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_1_AND_2, 0);
					break;
				case "\u0003":
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_1, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_2, 1);
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_1_AND_2, 0);
					break;
				case "\u0004":
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_1, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_2, 0);
					DigitalOutCallbackFn((ushort)DigitalJoin.HDMI_OUT_1_AND_2, 1);
					break;
			}
		}

		public void CreateTCPConnection(string Ip_Address, ushort Port)
		{
			// An address that fails validateIPv4Address is rejected before anything is created.
			// Otherwise the method builds the socket client and replaces the message handler with
			// one bound to it. It subscribes before OpenComms, so state changes raised while
			// opening reach ConnectionStateChanged, and then queues the first full poll.
			if (!this.validateIPv4Address(Ip_Address))
			{
				DBG.d("CreateTCPConnection, Bad address passed as argument - " + Ip_Address);
				return;
			}

			DBG.i("CreateTCPConnection,  " + Ip_Address + " port = " + Port.ToString());

			this._comms = new TCPSocketClient();
			this._comms.Initialise(Ip_Address, Port, 32000);

			// message handling
			// create the MessageHandler object (in this case AVRMsgHandler)
			// hook up the client (this) callbacks
			// initialise the underlying comms (TCPSocketClient)
			this._msgHandler = new AVRMsgHandler(this);
			this._msgHandler.onConnectStateChanged += this.ConnectionStateChanged;
			this._msgHandler.Initialize(this._comms);

			this._msgHandler.OpenComms();

			this.Poll();
		}

		public void CreateSerialConnection() {

			// Follows the same sequence as the TCP path, using a J_SerialPort whose transmit side
			// is serialOut and whose receive side SetSerialRx feeds. No address check applies.
			this._serialPort = new J_SerialPort();

			this._serialPort.SerialTxDelegate = new Janus.Comms.StringParamDelegate(this.serialOut);

			DBG.d("Serial connection created");

			this._msgHandler = new AVRMsgHandler(this);
			this._msgHandler.onConnectStateChanged += this.ConnectionStateChanged;
			this._msgHandler.Initialize(this._serialPort);

			this._msgHandler.OpenComms();

			this.Poll();
		}

		private bool validateIPv4Address(string address)
		{
			Regex oIPv4 = new Regex(@"^\d{1,3}(\.\d{1,3}){3}$");
			Match oMatch = oIPv4.Match(address);
			return oMatch.Success;
		}

		public void Dispose()
		{
			// Runs the shared teardown, then tells the runtime that no finalizer call is needed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and managed resources
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The disposed flag makes repeat calls do nothing. All sixteen timers are stopped,
			// then disposed, before the handler and client are released. The disposing argument is
			// not read.
			if (!this.disposed)
			{
				this._volZone1Timer.Stop();
				this._volZone2Timer.Stop();
				this._trebleTimer.Stop();
				this._bassTimer.Stop();
				this._balanceTimer.Stop();
				this._lipSyncTimer.Stop();
				this._subTrimTimer.Stop();
				this._subStereoTrimTimer.Stop();
				this._dolbyLevellerTimer.Stop();
				this._bluetoothPollTimer.Stop();
				this._netPollTimer.Stop();
				this._fmPollTimer.Stop();
				this._dabPollTimer.Stop();
				this._dabScanningTimer.Stop();
				this._zone1SourceTimer.Stop();
				this._zone2SourceTimer.Stop();

				this._volZone1Timer.Dispose();
				this._volZone2Timer.Dispose();
				this._trebleTimer.Dispose();
				this._bassTimer.Dispose();
				this._balanceTimer.Dispose();
				this._lipSyncTimer.Dispose();
				this._subTrimTimer.Dispose();
				this._subStereoTrimTimer.Dispose();
				this._dolbyLevellerTimer.Dispose();
				this._bluetoothPollTimer.Dispose();
				this._netPollTimer.Dispose();
				this._fmPollTimer.Dispose();
				this._dabPollTimer.Dispose();
				this._dabScanningTimer.Dispose();
				this._zone1SourceTimer.Dispose();
				this._zone2SourceTimer.Dispose();

				if (this._msgHandler != null) {
					this._msgHandler.Dispose();
					this._msgHandler.CloseComms();
				}

				if (this._comms != null) {
					this._comms.Dispose();
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Open the comms
		/// </summary>
		public void Connect()
		{
			// Connect, Disconnect and Reconnect act on the current handler; before a Create call,
			// that is the one made in the constructor.
			if (this._msgHandler != null) {
				this._msgHandler.OpenComms();
			}
		}

		/// <summary>
		/// Disconnect
		/// </summary>
		public void Disconnect()
		{
			if (this._msgHandler != null) {
				this._msgHandler.CloseComms();
			}
		}

		/// <summary>
		/// Disconnect and reconnect
		/// </summary>
		public void Reconnect()
		{
			if (this._msgHandler != null) {
				// Closes, then reopens on the same handler. Unlike the Create methods, it does not
				// queue a poll.
				this._msgHandler.CloseComms();
				this._msgHandler.OpenComms();
			}
		}
	}

}
