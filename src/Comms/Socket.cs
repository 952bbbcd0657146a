namespace Janus.Comms
{
	/// <summary>
	/// Holds the handler types of SocketClient's status, receive and send events.
	/// </summary>
	internal static class Socket
	{
		public delegate void J_SocketStatusChangeEventHandler(SocketClient client, bool isConnected);
		public delegate void J_SocketRXEventHandler(SocketClient client, byte[] data);
		public delegate void J_SocketTXEventHandler(SocketClient client, byte[] data);
	}

	/// <summary>
	/// An HTTP request, as HTTPResp and HttpCommsInterface name it.
	/// </summary>
	internal interface HTTPReq
	{
	}
}
