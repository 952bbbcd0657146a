using Crestron.SimplSharp;

namespace Janus.Comms
{
	/// <summary>
	/// CommsInterface over a serial port driven by SIMPL: bytes to send go out through
	/// SerialTxDelegate, and what the port receives comes in through SimplRxSerialMessage. Strings
	/// hold one byte per char.
	/// </summary>
	internal class J_SerialPort : CommsInterface
	{
		private static readonly System.Text.Encoding LATIN1 = System.Text.Encoding.GetEncoding(28591);

		private bool _connected;

		public StringParamDelegate SerialTxDelegate { get; set; }

		public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

		public bool IsConnected { get { return _connected; } }

		public void Connect()
		{
			_setConnected(true);
		}

		public void Disconnect()
		{
			_setConnected(false);
		}

		public void SendData(byte[] data)
		{
			if (_connected && SerialTxDelegate != null)
			{
				SerialTxDelegate(LATIN1.GetString(data));
			}
		}

		public void SimplRxSerialMessage(string msg)
		{
			if (onReceivedFromNetwork != null)
			{
				onReceivedFromNetwork(LATIN1.GetBytes(msg));
			}
		}

		private void _setConnected(bool connected)
		{
			_connected = connected;
			if (onConnectionStatusChanged != null)
			{
				onConnectionStatusChanged(connected);
			}
		}
	}
}
