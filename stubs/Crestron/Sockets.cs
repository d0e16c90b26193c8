// Stand-in for the Crestron SDK's sockets (Crestron.SimplSharp.CrestronSockets), handing on to
// System.Net.Sockets. A datagram addressed to a multicast group goes to the setting
// CRESTRON_MULTICAST_ADDRESS (default 127.0.0.1) on the same port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketErrorCodes { SOCKET_OK, SOCKET_CONNECTION_FAILED, SOCKET_NOT_CONNECTED }

    public delegate void UDPServerReceiveCallback(UDPServer server, int bytesReceived);
    public delegate void TCPClientReceiveCallback(TCPClient client, int bytesReceived);

    public class UDPServer
    {
        private readonly IPEndPoint _remote;
        private Socket _socket;
        public byte[] IncomingDataBuffer;

        public UDPServer(string address, int port, int bufferSize)
        {
            IPAddress ip = IPAddress.Parse(address);
            if ((ip.GetAddressBytes()[0] & 0xF0) == 224)
                ip = IPAddress.Parse(CrestronEnvironment.Setting("CRESTRON_MULTICAST_ADDRESS", "127.0.0.1"));
            _remote = new IPEndPoint(ip, port);
            IncomingDataBuffer = new byte[bufferSize];
        }

        public SocketErrorCodes EnableUDPServer()
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // This stub binds an ephemeral local port rather than the port given to the
            // constructor, so it gets replies only to its own sends, unlike the SDK's server,
            // which listens on that port.
            _socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes DisableUDPServer()
        {
            if (_socket != null) _socket.Close();
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            _socket.SendTo(data, length, SocketFlags.None, _remote);
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes ReceiveDataAsync(UDPServerReceiveCallback callback)
        {
            Socket socket = _socket;
            Task.Run(async () =>
            {
                int count;
                try { count = await socket.ReceiveAsync(IncomingDataBuffer, SocketFlags.None); }
                catch (Exception) { return; } // closed by DisableUDPServer
                ErrorLog.Guard(() => callback(this, count));
            });
            return SocketErrorCodes.SOCKET_OK;
        }
    }

    public class TCPClient
    {
        private readonly string _address;
        private readonly int _port;
        private readonly TcpClient _client = new TcpClient();
        public byte[] IncomingDataBuffer;

        public TCPClient(string address, int port, int bufferSize)
        {
            _address = address;
            _port = port;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public SocketErrorCodes ConnectToServer()
        {
            try { _client.Connect(_address, _port); }
            catch (SocketException) { return SocketErrorCodes.SOCKET_CONNECTION_FAILED; }
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            if (!_client.Connected) return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            _client.GetStream().Write(data, 0, length);
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            if (!_client.Connected) return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            Task.Run(async () =>
            {
                int count;
                try { count = await _client.GetStream().ReadAsync(IncomingDataBuffer, 0, IncomingDataBuffer.Length); }
                catch (Exception) { return; }
                ErrorLog.Guard(() => callback(this, count));
            });
            return SocketErrorCodes.SOCKET_OK;
        }
    }
}
