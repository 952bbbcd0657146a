using System;

namespace Janus.Comms
{
	/// <summary>
	/// Socket transport that adds endpoint details, raw RX and TX events, and an asynchronous send.
	/// </summary>
	internal interface SocketClient : CommsInterface
	{
		Int32 Port { get; }
		String RemoteAddress { get; }
		String LocalAddress { get; }


		event Socket.J_SocketStatusChangeEventHandler SocketStatusChange;

		event Socket.J_SocketRXEventHandler DataRX;
		event Socket.J_SocketTXEventHandler DataTX;

		void SendDataASync(Byte[] theData);

		/// <summary>
		/// The overload takes a receive buffer size, while the other overload uses a default.
		/// </summary>
		void ConnectTo(String host, int port, int bufferSize);

		void ConnectTo(String host, int port);
	}
}
