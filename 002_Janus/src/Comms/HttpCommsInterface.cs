namespace Janus.Comms
{
	/// <summary>
	/// HTTP transport. Responses and errors come back through events, not from SendRequest.
	/// </summary>
	internal interface HttpCommsInterface
	{
        void Connect();
        void Disconnect();
        bool IsConnected { get; }
        void SendRequest(HTTPReq request, int timeout);
        event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        event ReceivedFromHTTPEventHandler onReceivedFromServer;
        event ErrorFromHTTPEventHandler onReceivedHttpError;
	}
}
