/*
 * Wraps an HTTP client: write-only settings configure it, NewRequest creates a request object, and
 * Dispatch sends a request and returns its response.
 */
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
    interface ICrestronClient
    {
        string UserName { set; }
        string Password { set; }
        string UserAgent { set; }
        bool KeepAlive { set; }
        string Accept { set; }
        int Timeout { set; }
        bool TimeoutEnabled { set; }

        ICrestronClientRequest NewRequest();
        ICrestronClientResponse Dispatch(ICrestronClientRequest request);
    }
}
