using System.Collections.Generic;
using System.Text;
using Janus.Comms;
using Janus.Timer;
using Janus.MessageHandler;

namespace Janus.Crestron.Arcam.AVR10Series {
	/// <summary>
	/// Message handler between AVRCS and its comms. Messages wait in a queue by priority (higher
	/// first, in order within one) until the link is up; one is in flight at a time, until a reply
	/// with its zone and command code arrives, or its timeout has passed after its last retry.
	/// Replies are framed '!' zone cmd answer len data '\r' from a byte stream that may split or join
	/// them; every status reply (answer 0x00), asked for or not, goes to
	/// AVRCS.OnCompleteMessageReceived. While connected, AVRCS polls and sends a heartbeat.
	/// </summary>
	internal class AVRMsgHandler : System.IDisposable {

		public const int CONNECTED = 32767;
		public const int DISCONNECTED = 0;
		private const int POLL_MS = 1000;
		private const int HEARTBEAT_MS = 10000;

		private static readonly Encoding LATIN1 = Encoding.GetEncoding(28591);

		public delegate void ConnectStateChangedEventHandler(int newState, int oldState);

		public event ConnectStateChangedEventHandler onConnectStateChanged;

		private readonly AVRCS _client;
		private readonly object _lock = new object();
		private readonly List<MessageItem> _queue = new List<MessageItem>();
		private readonly List<byte> _rx = new List<byte>();
		private readonly AsyncTimer _timeoutTimer = new AsyncTimer("MSG_TIMEOUT");
		private readonly AsyncTimer _pollTimer = new AsyncTimer("POLL");
		private readonly AsyncTimer _heartbeatTimer = new AsyncTimer("HEARTBEAT");
		private CommsInterface _comms;
		private MessageItem _inFlight;
		private int _sends;
		private int _state = DISCONNECTED;

		public AVRMsgHandler(AVRCS client) {
			_client = client;
			_timeoutTimer.Callback = _onTimeout;
			_pollTimer.Callback = _onPoll;
			_heartbeatTimer.Callback = _onHeartbeat;
		}

		public void Initialize(CommsInterface comms) {
			_comms = comms;
			_comms.onConnectionStatusChanged += _onConnectionStatusChanged;
			_comms.onReceivedFromNetwork += _onReceived;
		}

		public void OpenComms() {
			_comms.Connect();
		}

		public void CloseComms() {
			if (_comms != null) {
				_comms.Disconnect();
			}
		}

		public void AddMessage(MessageItem msg) {
			lock (_lock) {
				int at = _queue.FindIndex(queued => queued.Priority < msg.Priority);
				_queue.Insert(at < 0 ? _queue.Count : at, msg);
			}
			_sendNext();
		}

		public void Dispose() {
			if (_comms != null) {
				_comms.onConnectionStatusChanged -= _onConnectionStatusChanged;
				_comms.onReceivedFromNetwork -= _onReceived;
			}
			_timeoutTimer.Stop();
			_pollTimer.Stop();
			_heartbeatTimer.Stop();
			_timeoutTimer.Dispose();
			_pollTimer.Dispose();
			_heartbeatTimer.Dispose();
		}

		private void _sendNext() {
			lock (_lock) {
				if (_inFlight != null || _queue.Count == 0 || !_comms.IsConnected) {
					return;
				}
				_inFlight = _queue[0];
				_queue.RemoveAt(0);
				_sends = 0;
				_transmit();
			}
		}

		private void _transmit() {
			_sends++;
			_comms.SendData(LATIN1.GetBytes(_inFlight.Message));
			_timeoutTimer.CreateTimer(_inFlight.TimeoutMs);
		}

		private void _onTimeout(AsyncTimer firedBy) {
			lock (_lock) {
				if (_inFlight == null) {
					return;
				}
				if (_sends <= _inFlight.Retries && _comms.IsConnected) {
					_transmit();
					return;
				}
				_inFlight = null;
			}
			_sendNext();
		}

		private void _onConnectionStatusChanged(bool isConnected) {
			int oldState = _state;
			_state = isConnected ? CONNECTED : DISCONNECTED;
			if (isConnected) {
				_pollTimer.CreateTimerWithRepeat(POLL_MS, POLL_MS);
				_heartbeatTimer.CreateTimerWithRepeat(HEARTBEAT_MS, HEARTBEAT_MS);
			} else {
				_pollTimer.Stop();
				_heartbeatTimer.Stop();
				lock (_lock) {
					// The message in flight goes back to the front, to be sent again once the link
					// is up; half a frame received before the drop is dropped.
					_timeoutTimer.Stop();
					if (_inFlight != null) {
						_queue.Insert(0, _inFlight);
						_inFlight = null;
					}
					_rx.Clear();
				}
			}
			if (onConnectStateChanged != null) {
				onConnectStateChanged(_state, oldState);
			}
			_sendNext();
		}

		private void _onPoll(AsyncTimer firedBy) {
			// A poll is only queued when the last one has been answered, so a slow link does not
			// pile up queries.
			lock (_lock) {
				if (_inFlight != null || _queue.Count > 0) {
					return;
				}
			}
			_client.Poll();
		}

		private void _onHeartbeat(AsyncTimer firedBy) {
			_client.SendHeartbeat();
		}

		private void _onReceived(byte[] data) {
			List<byte[]> frames = new List<byte[]>();
			lock (_lock) {
				_rx.AddRange(data);
				while (true) {
					int start = _rx.IndexOf((byte)'!');
					if (start < 0) {
						_rx.Clear();
						break;
					}
					_rx.RemoveRange(0, start);
					if (_rx.Count < 5 || _rx.Count < 6 + _rx[4]) {
						break;
					}
					int length = 6 + _rx[4];
					if (_rx[length - 1] != '\r') {
						// Not a frame: look for the next start.
						_rx.RemoveAt(0);
						continue;
					}
					frames.Add(_rx.GetRange(0, length).ToArray());
					_rx.RemoveRange(0, length);
				}
			}
			foreach (byte[] frame in frames) {
				_onFrame(frame);
			}
		}

		private void _onFrame(byte[] frame) {
			ushort zone = frame[1];
			byte command = frame[2];
			string tag = "";
			bool matched = false;
			lock (_lock) {
				if (_inFlight != null && _inFlight.Message[1] == zone && _inFlight.Message[2] == command) {
					tag = _inFlight.Tag;
					_timeoutTimer.Stop();
					_inFlight = null;
					matched = true;
				}
			}
			// Answers 0x82 to 0x86 are errors and carry nothing to act on.
			if (frame[3] == 0x00) {
				_client.OnCompleteMessageReceived(zone, command, LATIN1.GetString(frame, 5, frame[4]), tag);
			}
			if (matched) {
				_sendNext();
			}
		}
	}
}
