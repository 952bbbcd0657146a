// Stand-in for the Crestron SDK's TCP client (Crestron.SimplSharp.CrestronSockets), doing the real work over System.Net.Sockets.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// Only four states exist here; the Crestron SDK's SocketStatus has others as well, such as
    /// waiting, broken locally and link lost, which this stub never reports.
    /// </summary>
    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT,
        SOCKET_STATUS_CONNECTED,
        SOCKET_STATUS_CONNECT_FAILED,
        SOCKET_STATUS_BROKEN_REMOTELY
    }

    public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient client, SocketStatus status);
    public delegate void TCPClientDataReceivedEventHandler(TCPClient client, byte[] data);

    /// <summary>
    /// One TCP connection to a server. ConnectToServer blocks until the connection is made or
    /// refused; received bytes then arrive on DataReceived from a reading thread, and a drop by
    /// the peer raises SocketStatusChange.
    /// </summary>
    public class TCPClient : IDisposable
    {
        private readonly string _address;
        private readonly int _port;
        private readonly byte[] _buffer;
        private TcpClient _tcp;
        private volatile bool _closing;

        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            _address = addressToConnectTo;
            _port = portNumber;
            _buffer = new byte[bufferSize];
        }

        public SocketStatus ClientStatus { get; private set; }

        public string LocalAddress
        {
            get { return (_tcp != null && _tcp.Connected) ? ((System.Net.IPEndPoint)_tcp.Client.LocalEndPoint).Address.ToString() : ""; }
        }

        public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;
        public event TCPClientDataReceivedEventHandler DataReceived;

        public SocketStatus ConnectToServer()
        {
            try
            {
                _tcp = new TcpClient();
                _tcp.Connect(_address, _port);
                ClientStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                new Thread(ReadLoop) { IsBackground = true }.Start();
            }
            catch (SocketException)
            {
                ClientStatus = SocketStatus.SOCKET_STATUS_CONNECT_FAILED;
            }
            return ClientStatus;
        }

        public void DisconnectFromServer()
        {
            _closing = true;
            if (_tcp != null)
            {
                _tcp.Close();
            }
            ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        }

        public int SendData(byte[] data, int length)
        {
            try
            {
                _tcp.GetStream().Write(data, 0, length);
                return length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private void ReadLoop()
        {
            try
            {
                NetworkStream stream = _tcp.GetStream();
                int count;
                while ((count = stream.Read(_buffer, 0, _buffer.Length)) > 0)
                {
                    byte[] data = new byte[count];
                    Array.Copy(_buffer, data, count);
                    if (DataReceived != null)
                    {
                        DataReceived(this, data);
                    }
                }
            }
            catch (Exception)
            {
            }

            if (!_closing)
            {
                ClientStatus = SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY;
                if (SocketStatusChange != null)
                {
                    SocketStatusChange(this, ClientStatus);
                }
            }
        }

        public void Dispose()
        {
            DisconnectFromServer();
        }
    }
}
