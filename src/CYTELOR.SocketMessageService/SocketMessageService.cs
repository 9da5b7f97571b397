/*
 * Keeps a TCP client connection to a host given as an IPv4 address or a name, sends raw bytes or
 * UTF-8 text, and raises events on connect, on disconnect and for each chunk received. Open
 * replaces the client and starts an asynchronous connect. ConnectCallBack finishes it and starts a
 * receive loop, and ReceiveCallBack passes each chunk on and re-arms itself on one shared buffer.
 * A five-second timer started by Open calls Open again while the current client is not connected.
 * Close stops the timer and closes the client, and Dispose also releases and clears it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CYTELOR.Interface;

namespace CYTELOR.SocketMessageService
{
    public class SocketMessageService : IMessageService, IDisposable
    {
        Timer _checkConnectionStateTimer;
        /// <summary>
        /// Set to 1 and back to 0 with Interlocked.Exchange so overlapping timer ticks never run
        /// Open at the same time; a tick that finds it at 1 does nothing.
        /// </summary>
        long _reconnectTimerRunning;
        ILogger _logger;
        string _server;
        int _port;
        TcpClient _tcpClient = null;        
        /// <summary>
        /// Every receive uses this 1,048,576-byte buffer, which is the most that one callback can
        /// deliver; data is copied out before the next receive overwrites it.
        /// </summary>
        Byte[] _recvDataBuffer = new Byte[1024 * 1024];

        public SocketMessageService(ILogger logger, string server, int port)
        {
            _logger = logger;
            _server = server;
            _port = port;
        }

        #region IMessageService
        public void Open()
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "Open"));
                _logger.WriteInformation(string.Format("server = {0}", _server));
                _logger.WriteInformation(string.Format("port = {0}", _port));
            }

            // Once the field points at the new client, callbacks still pending for the old one
            // fail the AsyncState check and do nothing.
            if (_tcpClient != null) { _tcpClient.Close(); }
            _tcpClient = new TcpClient(AddressFamily.InterNetwork);
                        
            IPAddress iPAddress = null;            
            IPAddress.TryParse(_server, out iPAddress);

            // Errors thrown while starting the connect are only logged; the timer below is still
            // created, so the next tick tries again.
            try
            {
                if (iPAddress != null)
                {
                    _tcpClient.BeginConnect(iPAddress, _port, new AsyncCallback(ConnectCallBack), _tcpClient);
                }
                else
                {
                    _tcpClient.BeginConnect(_server, _port, new AsyncCallback(ConnectCallBack), _tcpClient);
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.WriteException(ex);
                }
            }

            // Each Open, including one called from a tick, disposes the old timer and starts a new
            // one that first fires after 5000 ms and then every 5000 ms.
            if (_checkConnectionStateTimer != null) { _checkConnectionStateTimer.Dispose(); }
            _checkConnectionStateTimer = new Timer((state) =>
            {
                if (Interlocked.Exchange(ref _reconnectTimerRunning, 1) == 0)
                {
                    // Connected stays false while a connect is still pending, so an attempt that
                    // takes more than five seconds is replaced by a new Open.
                    if (_tcpClient != null && !_tcpClient.Connected)
                    {
                        Open();
                    }
                   
                    Interlocked.Exchange(ref _reconnectTimerRunning, 0);
                }
            }, null, 5000, 5000);
        }

        public void Close()
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "Close"));
            }

            if (_checkConnectionStateTimer != null)
            {
                _checkConnectionStateTimer.Dispose();
            }

            // With the field null, no tick calls Open until the caller calls Open again.
            _checkConnectionStateTimer = null;

            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
        }

        public void Dispose()
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "Dispose"));
            }

            Close();

            if (_tcpClient != null)
            {               
                _tcpClient.Dispose();
                _tcpClient = null;
            }
        }

        public bool IsConnected()
        {
            // Socket.Connected reflects the state as of the last I/O, so a peer that dropped
            // silently can still read as connected.
            return _tcpClient != null && _tcpClient.Connected;
        }

        public event ChanelConnected OnChanelConnected;
        public event ChanelDisconnected OnChanelDisconnected;
        public event ReceivedMessageContent OnReceivedMessageContent;

        /// <summary>
        /// Returns false instead of throwing when there is no connected client. Write blocks until
        /// the bytes are handed to the stack, and no framing is added.
        /// </summary>
        public bool SendMessage(Byte[] messageContent)
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "SendMessage"));
            }

            if (messageContent == null)
            {
                throw new ArgumentNullException(nameof(messageContent));
            }

            if (_tcpClient == null || !_tcpClient.Connected)
            {
                return false;
            }

            NetworkStream networkStream = _tcpClient.GetStream();

            networkStream.Write(messageContent, 0, messageContent.Length);

            return true;
        }

        public bool SendMessage(string messageContent)
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "SendMessage"));
            }

            if (messageContent == null)
            {
                throw new ArgumentNullException(nameof(messageContent));
            }

            if (_tcpClient == null || !_tcpClient.Connected)
            {
                return false;
            }

            // The text goes out as bare UTF-8 with no length prefix or terminator, so the receiver
            // must find message boundaries on its own.
            Byte[] bufferToSend = Encoding.UTF8.GetBytes(messageContent);

            NetworkStream networkStream = _tcpClient.GetStream();

            networkStream.Write(bufferToSend, 0, bufferToSend.Length);
            
            return true;
        }

        #endregion

        #region Private
        private void ConnectCallBack(IAsyncResult result)
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "ConnectCallBack"));
            }

            // Completions that belong to a client that a later Open replaced are dropped here.
            if (_tcpClient != null && _tcpClient == result.AsyncState)
            {
                try
                {
                    _tcpClient.EndConnect(result);
                }
                catch(Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.WriteException(ex);
                    }

                    // A failed connect raises no event and starts no receive; recovery is left to
                    // the next timer tick.
                    return;
                }
                                               
                if (_tcpClient.Connected)
                {
                    if (_logger != null)
                    {
                        _logger.WriteInformation("SocketMessageService: Connected!");
                    }

                    if (OnChanelConnected != null)
                    {
                        OnChanelConnected();
                    }
                }
                                
                // The loop starts on the socket itself and passes the client as state, so
                // ReceiveCallBack can apply the same check for a replaced client.
                _tcpClient.Client.BeginReceive(_recvDataBuffer, 0, _recvDataBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), _tcpClient);
            }
        }

        private void ReceiveCallBack(IAsyncResult result)
        {
            if (_logger != null)
            {
                _logger.WriteInformation(string.Format("SocketMessageService: {0}", "ReceiveCallBack"));
            }

            if (_tcpClient != null && _tcpClient == result.AsyncState)
            {
                // The -1 remains only when EndReceive throws, and that path returns before the
                // value is used.
                int numberOfReceivedBytes = -1;
                
                try
                {
                    numberOfReceivedBytes = _tcpClient.Client.EndReceive(result);
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.WriteException(ex);
                    }

                    OnChanelDisconnected?.Invoke();
                    return;
                }

                if (_logger != null)
                {
                    _logger.WriteInformation(string.Format("SocketMessageService: Received bytes = {0}", numberOfReceivedBytes));
                }               

                // Zero bytes means the peer closed its side. Closing the socket ends the loop, and
                // the timer then sees the client as not connected and reopens.
                if (numberOfReceivedBytes == 0)
                {
                    _tcpClient.Client.Close();
                    OnChanelDisconnected?.Invoke();
                    return;
                }

                if (numberOfReceivedBytes > 0)
                {
                    // The chunk is copied because the shared buffer is reused. One chunk may hold
                    // part of a message or several messages, as TCP keeps no boundaries.
                    Byte[] receivedData = new byte[numberOfReceivedBytes];
                    Array.Copy(_recvDataBuffer, 0, receivedData, 0, numberOfReceivedBytes);

                    if (OnReceivedMessageContent != null)
                    {
                        OnReceivedMessageContent(receivedData);
                    }
                }
                
                // The next receive starts only after the subscribers return, so a slow handler
                // delays all further reading.
                _tcpClient.Client.BeginReceive(_recvDataBuffer, 0, _recvDataBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), _tcpClient);
            }
        }
        #endregion
    }
}
