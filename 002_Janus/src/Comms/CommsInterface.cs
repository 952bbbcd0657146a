using System;

namespace Janus.Comms
{
	/// <summary>
	/// Byte-level connection contract. Status and received data arrive as events instead of return
	/// values.
	/// </summary>
	internal interface CommsInterface
	{
		void Connect();
		void Disconnect();
		Boolean IsConnected { get; }
		void SendData(byte[] data);

		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
	}

	internal delegate void ConnectionStatusChangedEventHandler(bool isConnected);
	internal delegate void ReceivedFromNetworkEventHandler(byte[] data);
}
