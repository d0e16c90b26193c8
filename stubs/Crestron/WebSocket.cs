// Stand-in for the Crestron SDK's WebSocket client (Crestron.SimplSharp.CrestronWebSocketClient), handing on
// to System.Net.WebSockets.ClientWebSocket. Like the processor's client it accepts the speaker's
// self-signed certificate.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronWebSocketClient
{
    public class WebSocketClient
    {
        public enum WEBSOCKET_RESULT_CODES
        {
            WEBSOCKET_CLIENT_SUCCESS = 0,
            WEBSOCKET_CLIENT_ALREADY_CONNECTED = 1,
            WEBSOCKET_CLIENT_CONNECTION_FAILED = 2,
            WEBSOCKET_CLIENT_SOCKET_SEND_FAILED = 3,
            WEBSOCKET_CLIENT_NOT_CONNECTED = 4,
            WEBSOCKET_CLIENT_PENDING = 5
        }

        public enum WEBSOCKET_PACKET_TYPES
        {
            WEBSOCKET_PACKET_TYPE_TEXT = 1,
            WEBSOCKET_PACKET_TYPE_BINARY = 2,
            WEBSOCKET_PACKET_TYPE_CLOSE = 8
        }

        public delegate int WebSocketClientReceiveCallback(byte[] data, uint datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_RESULT_CODES error);

        private ClientWebSocket _socket;
        public WebSocketClientReceiveCallback ReceiveCallBack;
        /// <summary>
        /// This stub never reads SSL or KeepAlive, so whether TLS is used follows from the ws or
        /// wss scheme in URL alone, whereas on the Crestron client these fields are connection
        /// settings.
        /// </summary>
        public bool SSL;
        public string URL;
        public bool KeepAlive;
        public string Protocol;
        public string AddOnHeader;

        public bool Connected { get { return _socket != null && _socket.State == WebSocketState.Open; } }

        public WEBSOCKET_RESULT_CODES ConnectEx()
        {
            if (Connected) return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ALREADY_CONNECTED;
            var socket = new ClientWebSocket();
            socket.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            if (!string.IsNullOrEmpty(Protocol)) socket.Options.AddSubProtocol(Protocol);
            foreach (string line in (AddOnHeader ?? "").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                try { if (colon > 0) socket.Options.SetRequestHeader(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()); }
                catch (ArgumentException) { } // a header the client sets itself
            }
            try { socket.ConnectAsync(new Uri(URL), CancellationToken.None).Wait(5000); }
            catch (AggregateException) { }
            if (socket.State != WebSocketState.Open)
            {
                socket.Abort();
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_CONNECTION_FAILED;
            }
            _socket = socket;
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }

        /// <summary>Receives one whole message on a background thread and hands it to ReceiveCallBack; a closed
        /// or broken connection arrives as a CLOSE packet.</summary>
        public WEBSOCKET_RESULT_CODES ReceiveAsync()
        {
            ClientWebSocket socket = _socket;
            if (socket == null) return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_NOT_CONNECTED;
            Task.Run(async () =>
            {
                var message = new MemoryStream();
                var buffer = new byte[8192];
                var type = WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_CLOSE;
                try
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Text) type = WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_TEXT;
                    if (result.MessageType == WebSocketMessageType.Binary) type = WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_BINARY;
                }
                catch (Exception)
                {
                    if (socket != _socket) return; // a connection this client has already left
                }
                byte[] data = message.ToArray();
                ErrorLog.Guard(() => ReceiveCallBack(data, (uint)data.Length, type, WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS));
            });
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
        }

        public WEBSOCKET_RESULT_CODES Send(byte[] data, uint length, WEBSOCKET_PACKET_TYPES type)
        {
            try
            {
                lock (this) _socket.SendAsync(new ArraySegment<byte>(data, 0, (int)length), type == WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_BINARY ? WebSocketMessageType.Binary : WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            catch (Exception)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_SEND_FAILED;
            }
        }

        /// <summary>
        /// Here the socket is aborted at once, with no close handshake and no disconnect callback,
        /// and userObject is ignored; the Crestron client's DisconnectAsync closes in the
        /// background and reports through its DisconnectCallBack, passing userObject on.
        /// </summary>
        public WEBSOCKET_RESULT_CODES DisconnectAsync(object userObject)
        {
            ClientWebSocket socket = _socket;
            if (socket == null) return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_NOT_CONNECTED;
            _socket = null;
            socket.Abort();
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }
    }
}
