/*
 * Delegate type for handlers that receive data as a byte array.
 */
namespace Janus.Comms
{
    internal delegate void ReceivedFromNetworkEventHandler(byte[] data);

}
