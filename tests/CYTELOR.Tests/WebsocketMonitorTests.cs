/*
 * Tests FleckWebsocketMonitor on a free loopback port. A ClientWebSocket sends two text messages,
 * and the callback must receive each as UTF-8 bytes in send order, non-ASCII text included.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYTELOR.WebsocketMonitor;
using Xunit;

namespace CYTELOR.Tests
{
    public class WebsocketMonitorTests
    {
        [Fact]
        public async Task TextMessagesReachTheCallbackInOrderAndStopListenFreesThePort()
        {
            // Free only returns a port that was free a moment ago; the monitor binds it
            // afterwards.
            var port = TestPorts.Free();
            var url = "ws://127.0.0.1:" + port;
            var received = new BlockingCollection<byte[]>();
            var monitor = new FleckWebsocketMonitor(null, url);
            monitor.BeginListen(message => received.Add(message));

            using (var client = new ClientWebSocket())
            {
                await client.ConnectAsync(new Uri(url), CancellationToken.None);
                foreach (var text in new[] { "first", "第二 message" })
                {
                    await client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                Assert.True(received.TryTake(out var first, 5000));
                Assert.True(received.TryTake(out var second, 5000));
                Assert.Equal(Encoding.UTF8.GetBytes("first"), first);
                Assert.Equal(Encoding.UTF8.GetBytes("第二 message"), second);
                await client.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            monitor.StopListen();

            // Binding the same port would throw while the monitor still held it, so starting this
            // listener shows StopListen released it.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
        }
    }
}
