/*
 * Describes an outgoing HTTP request: URL, request type, a body given as bytes or text, content
 * type and headers.
 */
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
    interface ICrestronClientRequest
    {
        UrlParser Url { get; set; }
        string RequestType { set; }
        byte[] ContentBytes { set; }
        string ContentString { set; }
        string ContentType { set; }
        void SetHeaderValue(string key, string value);
    }
}
