/*
 * Drives a receiver's zone 1 and zone 2 by turning the framework's protocol calls into calls on an
 * AVRCS object, and turning that object's join callbacks back into framework state and events. The
 * constructor stops the supplied transport. Initialize then creates the AVRCS object, registers
 * the four feedback callbacks and opens that object's own TCP connection to the stored address on
 * port 50000, so Initialize must run before any command or connect call. Commands rescale 0–100
 * levels into device ranges with Scale, and feedback rescales the other way while updating _mute,
 * _volume and _zone2. Connection changes reach the framework only through a five-second timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

using Crestron.RAD.Common;


using Janus.Timer;


using Janus.Debug;

namespace Janus.Crestron.Arcam.AVR10Series {
	internal class AVR_Protocol : AAVReceiverProtocol {

		/// <summary>
		/// Shared by every instance and named after the AVRCS type; the constructor points its
		/// custom logger at _onCheckCustomLogger.
		/// </summary>
		protected static readonly Janus.Debug.Debug	DBG = new Janus.Debug.Debug(typeof(AVRCS).FullName);

		/// <summary>
		/// Stays null until Initialize runs, which is why Dispose and the do* methods check it
		/// first.
		/// </summary>
		public AVRCS instance;

		#region Variables
			protected string _ipAddress;
			/// <summary>
			/// Indexed by zone number minus one, so index 0 is zone 1; Initialize sizes it to the
			/// zone count plus one.
			/// </summary>
			protected uint[] _volume;
			protected bool _mute;
			/// <summary>
			/// Holds the latest state from the CONNECTED join until _SendConnectedFB reports it.
			/// </summary>
			protected bool _Connected;
			/// <summary>
			/// First entry of the framework zone list, or null when there is none; every use is
			/// wrapped in a catch so a null zone is only logged.
			/// </summary>
			AAvrZone _zone2;

			#region Source/Volume Lookups
			/// <summary>
			/// Maps framework sources to the device source names that are appended after "ZONE 1 "
			/// or "ZONE 2 " in input commands; OnZoneSourceFeedback also searches it in reverse.
			/// </summary>
			protected readonly Dictionary<AudioConnections, string> audioSourceLookup = new Dictionary<AudioConnections, string>
		{
			{AudioConnections.PVR,				"PVR"},
			{AudioConnections.UHD,				"UHD"},
			{AudioConnections.BlueRay,		 	"BD"},
			{AudioConnections.Sat, 				"SAT"},
			{AudioConnections.AV, 				"AV"},
			{AudioConnections.Game,				"GAME"},
			{AudioConnections.SetTopBox,	 	"STB"},
			{AudioConnections.Display, 			"DISPLAY"},
			{AudioConnections.Cd, 				"CD"},
			{AudioConnections.Aux,				"AUX" },
			{AudioConnections.Net, 				"NET" },
			{AudioConnections.Bluetooth, 		"BLUETOOTH" },
			{AudioConnections.Fm,				 "FM" },
			{AudioConnections.Dab,				 "DAB" },
			{AudioConnections.FollowZoneOne,	 "FOLLOW ZONE 1" }
		};
			/// <summary>
			/// Video sources are a subset of the audio table, so a name found here is also found
			/// there.
			/// </summary>
			protected readonly Dictionary<VideoConnections, string> videoSourceLookup = new Dictionary<VideoConnections, string> 
		{
			{VideoConnections.PVR,			"PVR"},
			{VideoConnections.UHD,			"UHD"},
			{VideoConnections.BlueRay, 		"BD"},
			{VideoConnections.Sat, 			"SAT"},
			{VideoConnections.AV, 			"AV"},
			{VideoConnections.Game,			"GAME"},
			{VideoConnections.SetTopBox,	"STB"},
			{VideoConnections.FollowZoneOne,"FOLLOW ZONE 1" }
		};
			#endregion
			#endregion

		/// <summary>
		/// Delays connection reporting; its callback is set in the constructor.
		/// </summary>
		private AsyncTimer _connectedDelay = new AsyncTimer("CONNECTED_DELAY");

		public AVR_Protocol(TcpTransport transport, byte id, string ipAddress) : base(transport, id) {

			_ipAddress = ipAddress;

			DBG.OnCheckCustomLogger = _onCheckCustomLogger;

			_connectedDelay.Callback = _SendConnectedFB;

			DBG.d("IP Addresse " + ipAddress);
			// Stopped because all device traffic goes through the connection that Initialize opens
			// on the AVRCS object, not through this transport.
			transport.Stop();
		}

		public override void Dispose() {
			base.Dispose();
			// instance is still null if Initialize never ran.
			if (instance != null) {
				instance.Dispose();
			}
		}

		public override void Initialize(object driverData) {

			base.Initialize(driverData);

			instance = new AVRCS();

			DBG.d("Initialize Started");

			try {
				// For example, one extra zone gives a length of 2, so zone 1 uses index 0 and zone
				// 2 uses index 1.
				_volume = new uint[base.AvrZoneData.AvrZone.Count + 1];
				DBG.e("Initialize volume");
			} catch {
				// Reached when the zone data or its list is missing, which leaves room for zone 1
				// only.
				_volume = new uint[1];
				DBG.e("Initialize catch volume");
			}

			instance.DigitalOutCallbackFn = digitalFeedbackProc;
			instance.AnalogOutCallbackFn = analogFeedbackProc;
			instance.StrOutCallbackFn = stringFeedbackProc;
			instance.StrOutArrayCallbackFn = stringArrayProc;
			instance.limitPoll = 1;
			// The callbacks above are assigned before the connection is created, so no early
			// feedback is missed.
			instance.CreateTCPConnection(_ipAddress, 50000);

			DBG.e("IP Addresse " + _ipAddress);

			// Default ceiling for volume scaling; the "Max Volume" attribute can lower it.
			MaxVolume = 99;

			try {
				// Throws when the list is empty or missing; _zone2 then stays null.
				_zone2 = base.AvrZoneData.AvrZone[0];
				DBG.i("Zone 2 Present");
			} catch{
				DBG.e("No zone 2 Information");
				
			}
		}

		/// <summary>
		/// Routes debug output to the framework log only while logging is enabled; returning null
		/// leaves the debug object on its own output.
		/// </summary>
		Action<string> _onCheckCustomLogger(Janus.Debug.Debug debugObj) {

			if(base.EnableLogging) {
				return  base.Log;
			}

			return null;
		}

		void digitalFeedbackProc(ushort type, ushort value) {
			DBG.d("digitalFeedbackProc - Type : " + type.ToString() + " - Value : " + value.ToString());
			switch (type)
			{
			// Power and mute joins act only on value 1; value 0 is ignored, because each state has
			// its own separate on join and off join.
			case (ushort)AVRCS.DigitalJoin.UNIT_IS_ON:
					if (value == 1)
					{
							DBG.i("AVRCS.DigitalJoin.UNIT_IS_ON ON");
							DeConstructPower("ON");
					}
					break;
			case (ushort)AVRCS.DigitalJoin.UNIT_IS_OFF:
					if (value == 1)
					{
							DBG.i("Unit Power is set to off");
							DeConstructPower("OFF");
					}
					break;
			case (ushort)AVRCS.DigitalJoin.ZONE1_MUTE_IS_ON:
					if (value == 1)
					{
							_mute = true;
							DBG.i("Mute state is set to on");
							// The event pairs the new mute state with the last zone 1 volume, so
							// volume and mute always travel together.
							FireEvent(AvrStateObjects.Volume, new Volume() { MuteIsOn = _mute, VolumeIs = _volume[0] });
					}
					break;
			case (ushort)AVRCS.DigitalJoin.ZONE1_MUTE_IS_OFF:
					if (value == 1)
					{
							_mute = false;
							DBG.i("Mute state is set to false");
							FireEvent(AvrStateObjects.Volume, new Volume() { MuteIsOn = _mute, VolumeIs = _volume[0] });
					}
					break;
			case (ushort)AVRCS.DigitalJoin.ZONE2_MUTE_IS_ON:
					try
					{
							// A null _zone2 raises an exception here, which the catch below turns
							// into a log line.
							if (value == 1)
							{
									_zone2.IsMuted = true;
							}
					}
					catch
					{
							DBG.e("_zone2 is null");
					}

					break;
			case (ushort)AVRCS.DigitalJoin.ZONE2_MUTE_IS_OFF:
					try
					{
							if (value == 1)
							{
									_zone2.IsMuted = false;
							}
					}
					catch
					{
							DBG.e("_zone2 is null");
					}

					break;
			// Every change of this join restarts the delay, so only the last state within five
			// seconds is reported. Example: up at 0 s and down at 2 s gives a single false report
			// at 7 s.
			case (ushort)AVRCS.DigitalJoin.CONNECTED:
					

					if (value == 1)
					{
							DBG.i("Connection State Set to true");
							_Connected = true;
					}
					else
					{
							DBG.i("Connection State Set to false");
							_Connected = false;
					}


					_connectedDelay.Stop();
					_connectedDelay.CreateTimer(5000);
					break;
			default:
					break;
			}
		}

		private void _SendConnectedFB(AsyncTimer firedBy) {
			// Stopped first so each timer run reports exactly once.
			_connectedDelay.Stop();
			ConnectionChanged(_Connected);
		}

		void analogFeedbackProc(ushort type, ushort value) {
			switch (type) {
			case (ushort)AVRCS.AnalogJoin.ZONE1_VOLUME: {
				// Stores the raw device value without rescaling, unlike OnZoneVolumeFeedback.
				this._volume[0] = value;
				FireEvent(AvrStateObjects.Volume, new Volume() { MuteIsOn = _mute, VolumeIs = _volume[0] });
			}
			break;
			case (ushort)AVRCS.AnalogJoin.ZONE2_VOLUME: {
				try {
								_zone2.VolumePercent = value;
						} catch {
							DBG.e("_zone2 is null");
						}
			}
			break;
			case (ushort)AVRCS.AnalogJoin.BASS: {
				try {
					DBG.d("BassPercentIs " + value.ToString());
					// Maps the device range 0–24 to a 0–100 percent and rounds up. For example, 12
					// gives 50 and 5 gives 20.83, which becomes 21.
					ushort bassConv = (ushort) Math.Ceiling(Scale(value, 0.0f, 24.0f, 0.0f, 100.0f));
					DBG.d("BassPercentIs converted" + bassConv.ToString());
					DeConstructBass(bassConv.ToString());
				} catch {
							DBG.e("_zone2 is null");
						}
			}
			break;
			case (ushort)AVRCS.AnalogJoin.TREBLE: {
				try {
					DBG.d("TreblePercentIs " + value.ToString());
					ushort trebleConv = (ushort) Math.Ceiling(Scale(value, 0.0f, 24.0f, 0.0f, 100.0f));
					DBG.d("TreblePercentIs converted" + trebleConv.ToString());
					DeConstructTreble(trebleConv.ToString());
				} catch {
					DBG.e("_zone2 is null");
				}
			}
			break;
			}
		}

		void stringFeedbackProc(ushort type, SimplSharpString value) {
			switch (type) {
			// The zone prefix is added so that DeConstructInput receives text in the form shown
			// below.
			case (ushort)AVRCS.SerialJoin.ZONE1_CURRENT_SOURCE:
				//Z1I<Source><Term>
				DeConstructInput("Z1I" + value.ToString());
				break;
			case (ushort)AVRCS.SerialJoin.ZONE2_CURRENT_SOURCE:
				//Z2I<Source><Term>
										try
										{
						DeConstructInput("Z2I" + value.ToString());
										}
										catch
										{
										DBG.e("_zone2 is null");
										}
												break;
			}
		}

		void stringArrayProc(ushort type, ushort idx, SimplSharpString value) {
			// Not currently in use
		}

		private void OnBusyFeedback(ushort value) {
			if (EnableLogging) {
				DBG.i("FEEDBACK --> OnBusyFeedback, value ====> " + value);
			}
		}

		private void OnZonePowerFeedback(int zone, bool powerOn) {
			string powerStatus = powerOn ? "ON": "OFF";

			if (EnableLogging) {
				DBG.i("FEEDBACK --> OnZonePowerFeedback, zone: " + zone + " power: " + powerOn);
			}

			// Zone 1 feeds the main receiver state. Zone n above that maps to framework zone n−2,
			// so zone 2 maps to AvrZone[0].
			if (zone == 1) {
				DeConstructPower(powerStatus);
				
			}
			else if (zone > 0 && zone - 1 < _volume.Length)                                       //For all other zones
			{

				OverrideDeconstructZonePower(AvrZoneData.AvrZone[zone - 2], powerStatus);

			}
		}

		private void OnZoneMuteFeedback(int zone, bool muted) {

			if (EnableLogging) {
				DBG.i("FEEDBACK --> OnZoneMuteFeedback, zone: " + zone + " power: " + muted);
				DBG.i("FEEDBACK --> OnZoneMuteFeedback, Volume ====> " + _volume[zone]);
			}

			string muteStatus = muted ? "ON": "OFF";
			if (zone == 1) {

				_mute = muted;
				FireEvent(AvrStateObjects.Volume, new Volume() { MuteIsOn = _mute, VolumeIs = _volume[0] });

			} else if (zone > 0 && zone - 1 < _volume.Length)                                       //For all other zones
			{
				OverrideDeconstructZoneMute(AvrZoneData.AvrZone[zone - 2], muteStatus);
			}
		}

		private void OnZoneSourceFeedback(int zone, string value) {

			if (EnableLogging) {
				DBG.i("FEEDBACK --> OnSourceFeedback, zone: " + zone + " source: " + value);
			}
			// A miss returns a default pair whose key is the enum's default value, so the checks
			// below act only on keys that differ from that value.
			var qryAudioKvp = audioSourceLookup.FirstOrDefault(x => x.Value.Equals(value));
			AudioConnections audioKey = qryAudioKvp.Key;

			var qryVideoKvp = videoSourceLookup.FirstOrDefault(x => x.Value.Equals(value));
			VideoConnections videoKey = qryVideoKvp.Key;

			if (zone == 1) {

				if (audioKey != default(AudioConnections)) {
					DeConstructAudioInput(value);
				}

				if (videoKey != default(VideoConnections)) {
					DeConstructInput(value);
				}

			} else if (zone > 0 && zone - 1 < _volume.Length)                                       //For all other zones
			{

				AvrZone curZone = AvrZoneData.AvrZone[zone - 2];

				if (audioKey != default(AudioConnections)) {
					OverrideDeconstructZoneAudioInput(curZone, value);
				}

				if (videoKey != default(VideoConnections)) {
					OverrideDeconstructZoneInput(curZone, value);
				}
			}

		}

		private void OnZoneVolumeFeedback(int zone, ushort value) {

			DBG.i("FEEDBACK --> OnZoneVolumeFeedback, zone: " + zone + " volume: " + value);

			// Maps 0..MaxVolume onto 0..99 and rounds up. For example, with MaxVolume 80 a value
			// of 40 gives 49.5, which becomes 50.
			uint volConv = (uint) Math.Ceiling(Scale(value, 0.0f, MaxVolume, 0.0f, 99.0f));

			if (zone > 0 && zone - 1 < _volume.Length) {
				_volume[zone - 1] = volConv;

				if (zone == 1) {

					// Zone 1 passes on the raw value, while the scaled value is kept only in
					// _volume.
					DeConstructVolume(value.ToString());
				} else {

					try {
						_zone2.VolumePercent = value;
						OverrideDeconstructZoneVolume(AvrZoneData.AvrZone[zone - 2], value.ToString());
					} catch {
						DBG.e("_zone2 is null");
					}
				}
			}
		}

		public override void Mute() {
			// Each zone 1 command passes zone number 1 together with a command string naming the
			// zone and the action.
			instance.fnMute(1, "ZONE 1 MUTE TOGGLE");
		}

		public override void MuteOn() {
			DBG.i("MuteOn");
			instance.fnMute(1, "ZONE 1 MUTE ON");
		}

		public override void MuteOff() {
			DBG.i("MuteOff");
			instance.fnMute(1, "ZONE 1 MUTE OFF");
		}

		public override void PowerOn() {
			instance.fnPower(1, "ZONE 1 ON");
		}

		public override void PowerOff() {
			instance.fnPower(1, "ZONE 1 OFF");
		}

		public override void SetVolume(uint volume) {

			// Maps 0–100 onto 0..MaxVolume and rounds up. For example, with MaxVolume 99 a volume
			// of 50 gives 49.5, which becomes 50.
			ushort calcedVol = (ushort) Math.Ceiling(Scale(volume, 0.0f, 100.0f, 0.0f, MaxVolume));

			instance.fnSetVolume(1, calcedVol);
			// The unscaled framework value is recorded without waiting for feedback.
			UnscaledRampingVolumeIs = volume;
			UnscaledVolumeIs = volume;
		}

		public override void PressVolumeUp() {
			instance.fnVolumeInc(1, "UP");
		}

		public override void PressVolumeDown() {
			instance.fnVolumeInc(1, "DOWN");
		}

		/// <summary>
		/// Nothing is sent on release; each press sends a single step.
		/// </summary>
		public override void ReleaseVolume() {
		}

		public override void SetBass(int action) {
			DBG.d("SetBass " + action.ToString());
			// Maps a 0–100 percent to the device range 0–24 and rounds up. For example, 30 gives
			// 7.2, which becomes 8.
			ushort calcedValue = (ushort) Math.Ceiling(Scale(action, 0.0f, 100.0f, 0.0f, 24.0f));
			DBG.d("SetBass converted" + calcedValue.ToString());
			instance.fnSetBass(calcedValue);
			// The base call runs after the device command has been sent.
			base.SetBass(action);
		}

		public override void BassUp(CommandAction action) {
			DBG.d("BassUp");
			instance.fnBassInc("UP");
			base.BassUp(action);
		}

		public override void BassDown(CommandAction action) {
			DBG.d("BassDown");
			instance.fnBassInc("DOWN");
			base.BassDown(action);
		}

		public override void SetTreble(int action) {
			DBG.d("SetTreble " + action.ToString());
			ushort calcedValue = (ushort) Math.Ceiling(Scale(action, 0.0f, 100.0f, 0.0f, 24.0f));
			DBG.d("SetTreble converted" + calcedValue.ToString());
			instance.fnSetTreble(calcedValue);
			base.SetTreble(action);
		}

		public override void TrebleUp(CommandAction action) {
			DBG.d("TrebleUp");
			instance.fnTrebleInc("UP");
			base.TrebleUp(action);
		}

		public override void TrebleDown(CommandAction action) {
			DBG.d("TrebleDown");
			instance.fnTrebleInc("DOWN");
			base.TrebleDown(action);
		}

		public override void SetVideoInput(VideoConnections videoConnection) {
			DBG.i("SetVideoInput Connect: "+videoConnection) ;
			if (EnableLogging) {
				DBG.i("FEEDBACK --> SetVideoInput, value ====> " + videoConnection);
			}

			try {
				//ZONE 1 <name><TERM> sets Zone 1 to the source 'name', which must exist

				DBG.d("SetVideoInput : " + videoSourceLookup[videoConnection]);
				// An unmapped connection throws KeyNotFoundException before anything is sent, and
				// only a log line results.
				instance.fnSetInput(1, "ZONE 1 " + videoSourceLookup[videoConnection]);
			}
			catch (KeyNotFoundException) {
				DBG.d("SetVideoInput : " + videoConnection);
				DBG.e("SetVideoInput - Invalid Video Connection = " + videoConnection);
			}

			
		}
	
		public override void SetAudioInput(AudioConnections audioConnection) {
			DBG.d("SetAudioInput : " + audioConnection);
			DBG.i("FEEDBACK --> SetAudioInput, value ====> " + audioConnection);


			try {
				//ZONE 1 <name><TERM> sets Zone 1 to the source 'name', which must exist

				DBG.d("SetAudioInput : " + audioSourceLookup[audioConnection]);
				instance.fnSetInput(1, "ZONE 1 " + audioSourceLookup[audioConnection]);
			}
			catch (KeyNotFoundException) {
				DBG.e("SetAudioInput - Invalid Audio Connection = " + audioConnection);
			}
			
		}

	
		/// <summary>
		/// The zone argument is ignored, so every zone override targets zone 2 and reports success.
		/// </summary>
		public override bool OverrideZoneDecrementVolume(CommonCommandGroupType zone) {
			instance.fnVolumeInc(2, "DOWN");
			return true;
		}

	
		public override bool OverrideZoneIncrementVolume(CommonCommandGroupType zone) {
			instance.fnVolumeInc(2, "UP");
			return true;
		}

	
		public override bool OverrideZoneMute(CommonCommandGroupType zone) {
			DBG.d("OverrideZoneMute : " + zone);

			instance.fnMute(2, "ZONE 2 MUTE TOGGLE");

			return true;
		}

	
		public override bool OverrideZoneMuteOn(CommonCommandGroupType zone) {
			DBG.d("OverrideZoneMuteOn : " + zone);

			instance.fnMute(2, "ZONE 2 MUTE ON");

			return true;
		}

	
		public override bool OverrideZoneMuteOff(CommonCommandGroupType zone) {
			DBG.d("OverrideZoneMuteOff : " + zone);
			instance.fnMute(2, "ZONE 2 MUTE OFF");

			return true;
		}

	
		public override bool OverrideZonePowerToggle(CommonCommandGroupType zone) {
			instance.fnPower(2, "ZONE 2 TOGGLE");
			
			return true;
		}

	
		public override bool OverrideZonePowerOn(CommonCommandGroupType zone) {
			instance.fnPower(2, "ZONE 2 ON");
			return true;
		}

	
		public override bool OverrideZonePowerOff(CommonCommandGroupType zone) {
			instance.fnPower(2, "ZONE 2 OFF");
			return true;
		}

	
		public override bool OverrideZoneSetVideoInputSource(CommonCommandGroupType zone, VideoConnections input) {
			DBG.d("OverrideZoneSetVideoInputSource : " + input);

			try {
				// An unmapped input is logged, but the method still returns true.
				instance.fnSetInput(2, "ZONE 2 " + videoSourceLookup[input]);
			}
			catch (KeyNotFoundException) {
				DBG.e("OverrideZoneSetVideoInputSource - Invalid Video Connection = " + input);
			}

			return true;
		}

	
		public override bool OverrideZoneSetAudioInputSource(CommonCommandGroupType zone, AudioConnections input) {

			try {
				instance.fnSetInput(2, "ZONE 2 " + audioSourceLookup[input]);
			}
			catch (KeyNotFoundException) {
				DBG.i("OverrideZoneSetAudioInputSource - Invalid Audio Connection = " + input);
			}
			return true;
		}

		public override bool OverrideZoneSetVolume(CommonCommandGroupType zone, uint volume) {
			// Uses the same 0–100 to 0..MaxVolume scaling as SetVolume.
			ushort calcedVol = (ushort) Math.Ceiling(Scale(volume, 0.0f, 100.0f, 0.0f, MaxVolume));

			instance.fnSetVolume(2, calcedVol);

			return true;
		}

		/// <summary>
		/// Both ramp overrides send nothing for any action and report it as handled.
		/// </summary>
		public override bool OverrideZoneVolumeDown(CommonCommandGroupType zone, CommandAction action) {
			if (action == CommandAction.Toggle) {
				// NOP: Unknown behavior.
				// Not in any control systems known.
				return true;
			}
			return true;
		}

		public override bool OverrideZoneVolumeUp(CommonCommandGroupType zone, CommandAction action) {
			if (action == CommandAction.Toggle) {
				// NOP: Unknown behavior.
				// Not in any control systems known.
				return true;
			}
			return true;
		}

		public override void SetUserAttribute(string attributeId, string attributeValue) {
			DBG.i("attributeId" + attributeId);
			if (string.IsNullOrEmpty(attributeValue)) {
				DBG.i("User attribute value was null or empty");
				return;
			}

			switch (attributeId) {
				case "Max Volume":
					uint unsignedInt;
					try {
						// An attribute value v from 0 to 20 gives a MaxVolume of 80 + v. For
						// example, "10" gives 90.
						unsignedInt = 20 - uint.Parse(attributeValue);
						MaxVolume = 100 - unsignedInt;
					} catch (System.FormatException) {
						DBG.e("Error Setting Max Volume with : "+attributeValue);
						
					}
					// Logged even after a FormatException, in which case MaxVolume is left
					// unchanged.
					DBG.i("Max Volume Key has been set : " + attributeValue);
					break;
			case "Support":
					// Passes the attribute text straight to the AVRCS object's console command.
					instance.ConsoleCommand(attributeValue);
					break;
			}
		}

		public override void SetUserAttribute(string attributeId, bool attributeValue) {
			
		}

		public void UpdateMaxVolume(uint value) {
			if (value != MaxVolume) {
				MaxVolume = value;
			}
		}

		internal uint ConvertVolumeToUint(double value, uint outputMin, uint outputMax) {
			double calcedValue = 0;

			const uint inputMin = 0;
			const uint inputMax = 100;

			// A linear map from 0–100 to outputMin..outputMax using Math.Round. For example, 50
			// mapped into 0..99 gives 49.5, which rounds to 50.
			calcedValue = Math.Round((((value - inputMin) * (outputMax - outputMin)) / (inputMax - inputMin)) + outputMin);

			return (uint) calcedValue;
		}

		/// <summary>
		/// Linear interpolation between two ranges; rawMin must differ from rawMax, and values
		/// outside the raw range map outside the scaled range.
		/// </summary>
		public static float Scale(float raw, float rawMin, float rawMax, float scaledMin, float scaledMax) {
			float rawRange = (rawMax - rawMin);
			float scaledRange = (scaledMax - scaledMin);
			return (((raw - rawMin) * (scaledRange / rawRange)) + scaledMin);
		}

		internal ValidatedRxData DriverValidateResponse(string buffer, CommonCommandGroupType commandGroup) {

			// Returns a result marked not valid with empty data for every input.
			return new ValidatedRxData(false, string.Empty);
		}

		internal void doConnect() {
			// Connect, disconnect and reconnect are forwarded to the AVRCS object only after
			// Initialize has created it.
			if (instance == null) {
				DBG.e("Attempt to connect before Initialize called");
				return;
			}
			instance.Connect();
		}

		internal void doDisconnect() {
			if (instance == null) {
				DBG.e("Attempt to disconnect before Initialize called");
				return;
			}
			instance.Disconnect();
		}

		internal void doReconnect() {
			if (instance == null) {
				DBG.e("Attempt to reconnect before Initialize called");
				return;
			}

			instance.Reconnect();
		}
	}
}
