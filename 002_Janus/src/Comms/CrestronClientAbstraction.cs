using System.Collections.Generic;

using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.CrestronSockets;

namespace Janus.Comms
{
	/// <summary>
	/// Request built by ICrestronClient.NewRequest and then passed to Dispatch. Most members can
	/// only be set.
	/// </summary>
	internal interface ICrestronClientRequest
	{
		UrlParser Url { get; set; }

		string RequestType { set; }

		byte[] ContentBytes { set; }

		string ContentString { set; }

		string ContentType { set; }

		void SetHeaderValue(string key, string value);
	}

	/// <summary>
	/// Response returned from Dispatch.
	/// </summary>
	internal interface ICrestronClientResponse
	{
		int Code { get; }

		string FirstHeader { get; }

		byte[] ContentBytes { get; }

		string ContentString { get; }

		/// <summary>
		/// Fills a dictionary supplied by the caller instead of returning a new one.
		/// </summary>
		void GetHeaders(Dictionary<string, string> outHeaders);
	}

	// Represents a connection through which requests can be dispatched.
	internal interface ICrestronClient
	{
		string UserName { set; }

		string Password { set; }

		string UserAgent { set; }

		bool KeepAlive { set; }

		string Accept { set; }

		int Timeout { set; }

		bool TimeoutEnabled { set; }

		ICrestronClientRequest NewRequest();

		/// <summary>
		/// Returns the response directly, so the call completes synchronously.
		/// </summary>
		ICrestronClientResponse Dispatch(ICrestronClientRequest request);
	}
}
