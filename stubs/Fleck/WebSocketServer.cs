// Stand-in for the Fleck websocket server library, which no package registry here serves.
// Only the members FleckWebsocketMonitor calls: it listens on the address and port of the ws:// URL,
// answers the websocket handshake and hands the frames to System.Net.WebSockets.WebSocketProtocol.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    /// <summary>
    /// A websocket connection and the callbacks set on it
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }

        Action OnClose { get; set; }

        Action<string> OnMessage { get; set; }

        Action<Exception> OnError { get; set; }
    }

    /// <summary>
    /// Websocket server on the address and port of a ws:// URL
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        private readonly TcpListener _listener;

        /// <summary>
        /// Fleck exposes this as its own ISocket type with a setter; this stub returns the raw
        /// Socket, read-only.
        /// </summary>
        public Socket ListenerSocket
        {
            get { return _listener.Server; }
        }

        public WebSocketServer(string location, bool supportDualStack = true)
        {
            var uri = new Uri(location);
            IPAddress address;
            // A host that is not an IP literal, such as a machine name, makes this stub listen on
            // every IPv4 interface. Fleck instead throws a FormatException asking for an IP
            // address.
            if (!IPAddress.TryParse(uri.Host, out address))
            {
                address = IPAddress.Any;
            }
            _listener = new TcpListener(address, uri.Port);
            if (supportDualStack && address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                _listener.Server.DualMode = true;
            }
        }

        /// <summary>
        /// Starts listening; config is called with each new connection
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await _listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var connection = new WebSocketConnection(client);
                    config(connection);
                    var run = connection.RunAsync();
                }
            });
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private readonly TcpClient _client;

        public Action OnOpen { get; set; }

        public Action OnClose { get; set; }

        public Action<string> OnMessage { get; set; }

        public Action<Exception> OnError { get; set; }

        public WebSocketConnection(TcpClient client)
        {
            _client = client;
        }

        public async Task RunAsync()
        {
            try
            {
                using (_client)
                {
                    var stream = _client.GetStream();
                    if (!await HandshakeAsync(stream))
                    {
                        return;
                    }
                    var socket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                    OnOpen?.Invoke();
                    var buffer = new byte[4096];
                    var message = new MemoryStream();
                    while (true)
                    {
                        var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                            OnClose?.Invoke();
                            return;
                        }
                        message.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            // Binary messages are dropped here, because the connection has no
                            // OnBinary as Fleck's does. OnClose is raised only for a received
                            // close frame, not after a failure.
                            if (result.MessageType == WebSocketMessageType.Text)
                            {
                                OnMessage?.Invoke(Encoding.UTF8.GetString(message.ToArray()));
                            }
                            message.SetLength(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
            }
        }

        /// <summary>
        /// Reads the HTTP upgrade request and answers it with the Sec-WebSocket-Accept of its key
        /// </summary>
        private static async Task<bool> HandshakeAsync(Stream stream)
        {
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                {
                    return false;
                }
                request.Append((char)one[0]);
            }
            var key = Regex.Match(request.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase);
            if (!key.Success)
            {
                return false;
            }
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Groups[1].Value + AcceptGuid)));
            }
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(response, 0, response.Length);
            return true;
        }
    }
}
