/*
 * Delegate type for handlers that receive a single HTTPResp object.
 */
namespace Janus.Comms
{
    internal delegate void ReceivedFromHTTPEventHandler(HTTPResp response);

}
