using System.Collections.Generic;

namespace Janus.Comms
{
	/// <summary>
	/// HTTP response that keeps a link back to the request that produced it.
	/// </summary>
	internal interface HTTPResp
	{
        HTTPReq Request { get; }

        int StatusCode { get; }

		string StatusMessage { get; }

		Dictionary<string, string> Headers { get; }

		byte[] getBytes();

		string getBody();
	}

    /// <summary>
    /// Carries the original request with the status code and content of a failed call.
    /// </summary>
    internal delegate void ErrorFromHTTPEventHandler(HTTPReq request, int statusCode, string content);
	internal delegate void ReceivedFromHTTPEventHandler(HTTPResp response);
}
