using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

using Janus.Timer;

using Janus.Debug;

namespace Janus.Comms {
	/// <summary>
	/// Reports a change of the connection status.
	/// </summary>
	internal delegate void ConnectionStatusChangedEventHandler(bool isConnected);

	/// <summary>
	/// Reports a non-successful response to a request.
	/// </summary>
	internal delegate void ErrorFromHTTPEventHandler(HTTPReq request, int statusCode, string content);

	/// <summary>
	/// Represents an HTTP Response. No support for query parameters.
	/// </summary>
	internal interface HTTPResp
	{
		/// <summary>
		/// The request that produced this response, so a handler can match a reply to its call.
		/// </summary>
		HTTPReq Request { get; }
		int StatusCode { get; }
		string StatusMessage { get; }
		/// <summary>
		/// Header names map to values, so each name holds only one value.
		/// </summary>
		Dictionary<string, string> Headers { get; }
		/// <summary>
		/// getBytes gives the raw body. getBody gives the same body as a string.
		/// </summary>
		byte[] getBytes();
		string getBody();
	}

	/// <summary>
	/// Additional structure for the consumption of the general TCP_Comms class.
	/// </summary>
	internal interface HttpCommsInterface {
		/// <summary>
		/// Attempts to start the asynchronous connection process.
		/// </summary>
		void Connect();
		/// <summary>
		/// Disconnects from the TCP server.
		/// </summary>
		void Disconnect();
		/// <summary>
		/// Determines if the client is connected to the TCP server.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Reports the current fully typed connection status of the client.
		/// </summary>
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

		/// <summary>
		/// Prepares a request to query some target host's URL with a specific HTTP method.
		/// </summary>
		void SendRequest(HTTPReq request, int timeout);

		/// <summary>
		/// Occurs when the client receives a response from the server.
		/// </summary>
		event ReceivedFromHTTPEventHandler onReceivedFromServer;

		/// <summary>
		/// Occurs when the client receives a non-successful response from a target.
		/// </summary>
		event ErrorFromHTTPEventHandler onReceivedHttpError;
	}

	/// <summary>
	/// Additional structure for the consumption of the general TCP_Comms class.
	/// </summary>
	internal interface CommsInterface {
		/// <summary>
		/// Attempts to start the asynchronous connection process.
		/// </summary>
		void Connect();
		/// <summary>
		/// Disconnects from the TCP server.
		/// </summary>
		void Disconnect();
		/// <summary>
		/// Determines if the client is connected to the TCP server.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Reports the current connection status of the client.
		/// </summary>
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		/// <summary>
		/// Occurs when the client receives messages from the TCP buffer and reports them.
		/// </summary>
		event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
		/// <summary>
		/// Initializes a send to the TCP network.
		/// </summary>
		/// <param name="data">An array of data to be sent.</param>
		void SendData(byte[] data);
	}

	/// <summary>
	/// An extended interface for an object managing communications.
	/// </summary>
	internal interface ExtendedCommsInterface : CommsInterface {
		/// <summary>
		/// Initializes a send to the TCP network of a given object.
		/// </summary>
		/// <param name="data">An object to be sent as a message.</param>
		void SendData(object msg);
	}
}
