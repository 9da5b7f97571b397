/*
 * Runs a Fleck WebSocket server at the configured URL and passes each text message from a client
 * to the caller's callback as UTF-8 bytes. BeginListen creates and starts the server, and
 * StopListen closes and releases it through the shared server field. Open, close, message and
 * error events are logged only when a logger was given.
 */
using System.Text;
using CYTELOR.Interface;

namespace CYTELOR.WebsocketMonitor
{
    public class FleckWebsocketMonitor : IMonitor
    {

        ILogger _logger = null;
        string _serviceURL = null;
        Fleck.WebSocketServer _webSocketServer = null;

        public FleckWebsocketMonitor(ILogger logger, string serviceURL)
        {
            _logger = logger;
            _serviceURL = serviceURL;
            _webSocketServer = null;
        }

        /// <summary>
        /// Setting the field to null after disposing makes any later call do nothing.
        /// </summary>
        public void StopListen()
        {
            if (_webSocketServer != null)
            {
                _webSocketServer.ListenerSocket.Close();
                _webSocketServer.Dispose();
                _webSocketServer = null;
            }
        }

        public void BeginListen(ReceivedMessageContent receivedMessage)
        {
            _webSocketServer = new Fleck.WebSocketServer(_serviceURL, true);
            // Fleck runs this setup once per client connection, so these handlers are attached to
            // each socket separately.
            _webSocketServer.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    if (_logger != null)
                    {
                        _logger.WriteInformation($"Websocket service open at:{_serviceURL}");
                    }
                };
                socket.OnClose = () =>
                {
                    if (_logger != null)
                    {
                        _logger.WriteInformation("Websocket service close");
                    }
                };
                // Logging comes first, so a message is logged even when no callback was passed.
                socket.OnMessage = message =>
                {
                    if (_logger != null)
                    {
                        _logger.WriteInformation($"From:[{_serviceURL}],Received:{message}");
                    }

                    if (receivedMessage != null)
                    {
                        // A message "hi" reaches the callback as the two bytes 0x68 0x69.
                        receivedMessage(Encoding.UTF8.GetBytes(message));
                    }
                };
                socket.OnError = exception =>
                {
                    if (_logger != null)
                    {
                        _logger.WriteException(exception);
                    }
                };
            });
        }
    }
}
