using Crestron.SimplSharp; // For Basic SIMPL# Classes

namespace Janus.Comms
{

    /**
     * Responsible for the high-level control of TCPClient, with methods designed
     * to work intuitively and smoothly with the Janus framework.
     * 
     */
    internal interface SocketClient : CommsInterface
    {

        int Port { get; }
        string RemoteAddress { get; }
        string LocalAddress { get; }

        /// <summary>
        /// Status, receive and send events use the handler types declared on Socket.
        /// </summary>
        event Socket.J_SocketStatusChangeEventHandler SocketStatusChange;
        event Socket.J_SocketRXEventHandler DataRX;
        event Socket.J_SocketTXEventHandler DataTX;

        /// <summary>
        /// Queues the bytes for sending without waiting for the send to complete.
        /// </summary>
        void SendDataASync(byte[] theData);

        /// <summary>
        /// The overload without bufferSize leaves the buffer size to the implementation.
        /// </summary>
        void ConnectTo(string host, int port, int bufferSize);
        void ConnectTo(string host, int port);

    }
}
