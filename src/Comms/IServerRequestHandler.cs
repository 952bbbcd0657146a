/*
 * Callback contract for code that takes a server response as a string.
 */
namespace Janus.Comms
{
    interface IServerRequestHandler
    {
        void HandleResponse(string response);
    }
}
