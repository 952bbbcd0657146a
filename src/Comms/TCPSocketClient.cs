/*
 * Keeps one TCP connection to a host and port for as long as it is wanted, from Connect until
 * Disconnect. Connect marks it wanted and starts the retry timer with no delay; each attempt
 * builds a fresh TCPClient, and a failed attempt or a drop by the peer schedules another after
 * RETRY_MS. _lock guards _wanted, _client and _connected, so an attempt that finishes after
 * Disconnect disposes its client instead of keeping it. A status change is raised once per real
 * change on both SocketStatusChange and onConnectionStatusChanged, and received bytes go out on
 * both DataRX and onReceivedFromNetwork.
 */
using System.Threading.Tasks;
using Crestron.SimplSharp.CrestronSockets;
using Janus.Timer;

namespace Janus.Comms
{
	/// <summary>
	/// SocketClient on Crestron's TCPClient. Connect keeps trying, and a dropped link is tried again,
	/// until Disconnect.
	/// </summary>
	internal class TCPSocketClient : SocketClient, System.IDisposable
	{
		private const int RETRY_MS = 2000;

		private readonly object _lock = new object();
		private readonly AsyncTimer _retryTimer = new AsyncTimer("SOCKET_RETRY");
		private TCPClient _client;
		private string _host;
		private int _port;
		private int _bufferSize = 4096;
		/// <summary>
		/// _wanted is true from Connect until Disconnect; _client is only set while it is true,
		/// since Disconnect clears both under the lock.
		/// </summary>
		private bool _wanted;
		private bool _connected;

		public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
		public event Socket.J_SocketStatusChangeEventHandler SocketStatusChange;
		public event Socket.J_SocketRXEventHandler DataRX;
		public event Socket.J_SocketTXEventHandler DataTX;

		public TCPSocketClient()
		{
			_retryTimer.Callback = _tryConnect;
		}

		public int Port { get { return _port; } }
		public string RemoteAddress { get { return _host; } }
		public string LocalAddress { get { TCPClient client = _client; return (client != null) ? client.LocalAddress : ""; } }
		public bool IsConnected { get { return _connected; } }

		public void Initialise(string host, int port, int bufferSize)
		{
			_host = host;
			_port = port;
			_bufferSize = bufferSize;
		}

		public void ConnectTo(string host, int port, int bufferSize)
		{
			Initialise(host, port, bufferSize);
			Connect();
		}

		public void ConnectTo(string host, int port)
		{
			ConnectTo(host, port, _bufferSize);
		}

		public void Connect()
		{
			lock (_lock)
			{
				// A second Connect while a connection is wanted, whether up or still being tried,
				// does nothing, so only one chain of attempts runs.
				if (_wanted)
				{
					return;
				}
				_wanted = true;
			}
			// The first attempt goes through the timer with no delay, the same path every retry
			// takes.
			_retryTimer.CreateTimer(0);
		}

		public void Disconnect()
		{
			TCPClient client;
			lock (_lock)
			{
				_wanted = false;
				_retryTimer.Stop();
				client = _client;
				_client = null;
			}
			if (client != null)
			{
				client.Dispose();
			}
			_setConnected(false);
		}

		public void SendData(byte[] data)
		{
			TCPClient client = _client;
			if (client != null && _connected)
			{
				client.SendData(data, data.Length);
				if (DataTX != null)
				{
					DataTX(this, data);
				}
			}
		}

		public void SendDataASync(byte[] theData)
		{
			// Each call queues its own task, so two async sends may reach the socket in either
			// order.
			Task.Run(() => SendData(theData));
		}

		public void Dispose()
		{
			Disconnect();
			_retryTimer.Dispose();
		}

		private void _tryConnect(AsyncTimer firedBy)
		{
			TCPClient client = new TCPClient(_host, _port, _bufferSize);
			client.DataReceived += _onData;
			client.SocketStatusChange += _onDropped;
			// The attempt runs outside the lock, so a slow one does not hold up Disconnect; if
			// Disconnect came meanwhile, the lock below finds _wanted false and disposes the new
			// client without retrying.
			bool up = client.ConnectToServer() == SocketStatus.SOCKET_STATUS_CONNECTED;
			lock (_lock)
			{
				if (up && _wanted)
				{
					_client = client;
				}
				else
				{
					client.Dispose();
					if (_wanted)
					{
						_retryTimer.CreateTimer(RETRY_MS);
					}
					return;
				}
			}
			_setConnected(true);
		}

		private void _onDropped(TCPClient client, SocketStatus status)
		{
			lock (_lock)
			{
				// A client already replaced or disposed can still report a drop; only the current
				// one counts.
				if (client != _client)
				{
					return;
				}
				_client = null;
				client.Dispose();
				_retryTimer.CreateTimer(RETRY_MS);
			}
			_setConnected(false);
		}

		private void _onData(TCPClient client, byte[] data)
		{
			if (DataRX != null)
			{
				DataRX(this, data);
			}
			if (onReceivedFromNetwork != null)
			{
				onReceivedFromNetwork(data);
			}
		}

		private void _setConnected(bool connected)
		{
			lock (_lock)
			{
				// Callers may report a state that already holds, such as Disconnect while never
				// connected; only a change is raised.
				if (_connected == connected)
				{
					return;
				}
				_connected = connected;
			}
			if (SocketStatusChange != null)
			{
				SocketStatusChange(this, connected);
			}
			if (onConnectionStatusChanged != null)
			{
				onConnectionStatusChanged(connected);
			}
		}
	}
}
