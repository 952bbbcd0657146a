/*
 * Exposes a received HTTP response: status code, FirstHeader, body as bytes or text, and headers
 * written into a caller-supplied dictionary.
 */
using System.Collections.Generic;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp;

namespace Janus.Comms
{
    interface ICrestronClientResponse
    {
        int Code { get; }
        string FirstHeader { get; }
        byte[] ContentBytes { get; }
        string ContentString { get; }

        void GetHeaders(Dictionary<string, string> outHeaders);
    }
}
