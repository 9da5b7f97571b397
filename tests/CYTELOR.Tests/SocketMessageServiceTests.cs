/*
 * Tests SocketMessageService as a TCP client of a local TcpListener. The service's events release
 * semaphores or fill a blocking collection. Each wait has a timeout, so a missing event fails the
 * test instead of hanging it. The first test covers sending before connecting, two-way raw bytes,
 * and reconnecting after the server side closes. The second shows that a second Open replaces the
 * connection and that Close stops later reconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace CYTELOR.Tests
{
    public class SocketMessageServiceTests
    {
        /// <summary>
        /// Bounded wait for the service to connect, failing with a message instead of blocking.
        /// </summary>
        private static TcpClient Accept(TcpListener listener, int milliseconds)
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(milliseconds), "no connection reached the listener");
            return accept.Result;
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var data = new byte[count];
            // Read may return fewer bytes than asked, so the loop adds up until count bytes have
            // arrived.
            for (var read = 0; read < count;)
            {
                read += stream.Read(data, read, count - read);
            }
            return data;
        }

        [Fact]
        public async Task ConnectsSendsReceivesAndReconnectsAfterTheServerDrops()
        {
            var listener = new TcpListener(IPAddress.Loopback, TestPorts.Free());
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var service = new SocketMessageService.SocketMessageService(null, "127.0.0.1", port);
            var connected = new SemaphoreSlim(0);
            var disconnected = new SemaphoreSlim(0);
            var received = new BlockingCollection<byte[]>();
            service.OnChanelConnected += () => connected.Release();
            service.OnChanelDisconnected += () => disconnected.Release();
            service.OnReceivedMessageContent += data => received.Add(data);
            try
            {
                // Before Open, sending reports false rather than throwing, while a null string
                // throws.
                Assert.False(service.SendMessage("before any connection"));
                Assert.Throws<ArgumentNullException>(() => service.SendMessage((string)null));

                service.Open();
                using (var server = Accept(listener, 5000))
                {
                    Assert.True(await connected.WaitAsync(5000));
                    Assert.True(service.SendMessage("hello"));
                    Assert.True(service.SendMessage(new byte[] { 1, 2, 3 }));
                    // Strings go out as UTF-8 with no framing: the 5 bytes of hello and the 3 raw
                    // bytes arrive as one 8-byte run.
                    Assert.Equal(Encoding.UTF8.GetBytes("hello").Concat(new byte[] { 1, 2, 3 }), Read(server.GetStream(), 8));

                    server.GetStream().Write(new byte[] { 9, 8, 7 }, 0, 3);
                    Assert.True(received.TryTake(out var data, 5000));
                    Assert.Equal(new byte[] { 9, 8, 7 }, data);
                }

                // Disposing the accepted client closes the server side; the service must raise its
                // disconnect event and report not connected.
                Assert.True(await disconnected.WaitAsync(5000));
                Assert.False(service.IsConnected());
                // A second accept without another Open shows the service reconnects by itself;
                // this wait is longer than the first.
                using (Accept(listener, 10000))
                {
                    Assert.True(await connected.WaitAsync(5000));
                }
            }
            finally
            {
                // Runs even when an assertion fails, releasing the service and the port.
                service.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public async Task ASecondOpenReplacesTheClientAndCloseStopsEveryReconnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, TestPorts.Free());
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var service = new SocketMessageService.SocketMessageService(null, "127.0.0.1", port);
            var connected = new SemaphoreSlim(0);
            var received = new BlockingCollection<byte[]>();
            service.OnChanelConnected += () => connected.Release();
            service.OnReceivedMessageContent += data => received.Add(data);
            try
            {
                service.Open();
                using (var first = Accept(listener, 5000))
                {
                    Assert.True(await connected.WaitAsync(5000));
                    // Opening while connected makes a new connection to the listener.
                    service.Open();
                    using (var second = Accept(listener, 5000))
                    {
                        Assert.True(await connected.WaitAsync(5000));
                        first.ReceiveTimeout = 5000;
                        // A 0-byte read means the service closed the first connection; the receive
                        // timeout fails the test if it stays open.
                        Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));
                        second.GetStream().Write(new byte[] { 4 }, 0, 1);
                        Assert.True(received.TryTake(out var data, 5000));
                        Assert.True(service.SendMessage(new byte[] { 5 }));
                        Assert.Equal(new byte[] { 5 }, Read(second.GetStream(), 1));

                        service.Close();
                        var late = listener.AcceptTcpClientAsync();
                        // After Close no connection may arrive within 6 seconds; WhenAny returning
                        // the delay task shows none did.
                        Assert.NotSame(late, await Task.WhenAny(late, Task.Delay(6000)));
                    }
                }
            }
            finally
            {
                service.Dispose();
                listener.Stop();
            }
        }
    }
}
