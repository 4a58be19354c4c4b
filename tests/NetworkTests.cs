/*
 * Exercises the UDP socket and RakNet proxy wrappers over real loopback sockets, pumping host
 * frames until datagrams arrive. The UDP tests bind a receiver and a sender and check payloads,
 * addresses and ports. They then test the Off rules by calling the handler's callback entry points
 * directly, with a reply built from the socket's private id. The RakNet tests use a plain
 * UdpClient as the remote peer, check how connect results are mapped, and feed the handler raw
 * callback ids to check that each id fires once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LitJson;
using Xunit;

namespace IXBERO.Tests
{
    public class NetworkTests : HostTest
    {
        /// <summary>
        /// The loopback address as text, used both as a send target and to match the remote address
        /// the receiver reports.
        /// </summary>
        private static readonly string Loopback = IPAddress.Loopback.ToString();

        [Fact]
        public void UdpSocketsExchangeDatagramsAndReportListeningErrorsAndClose()
        {
            KSUDPSocket receiver = KS.CreateUDPSocket();
            bool listening = false, closed = false;
            receiver.OnListening(r => listening = true);
            receiver.OnClose(r => closed = true);
            // Bind with no argument returns the port it got, which the sender targets. The port
            // returned by the sender's Bind(0) must show up as the remote port of the first
            // message.
            int port = receiver.Bind();
            var messages = new List<UDPSocketOnMessageListenerResult>();
            receiver.OnMessage(messages.Add, true);

            KSUDPSocket sender = KS.CreateUDPSocket();
            int senderPort = sender.Bind(0);
            GeneralCallbackResult error = null;
            sender.OnError(r => error = r);
            sender.Send(new UDPSocketSendOption { address = Loopback, port = port, message = "hi" });
            // Offset 1 and length 2 over {9, 1, 2, 3} select the bytes 1 and 2, which is what the
            // second message must carry.
            sender.Send(new UDPSocketSendOption { address = Loopback, port = port, message = new byte[] { 9, 1, 2, 3 }, offset = 1, length = 2 });
            // An unresolvable host name is expected to reach the sender's error listener; the test
            // only checks that some error was reported.
            sender.Send(new UDPSocketSendOption { address = "no-such-host.invalid", port = port, message = "lost" });
            // Only two messages are awaited because the third send never reaches the receiver.
            // Until stops after its pump limit, and the indexing below would then fail.
            Until(() => messages.Count == 2);
            receiver.Close();
            Frames();

            Assert.True(listening);
            Assert.Equal("hi", Encoding.UTF8.GetString(messages[0].message));
            Assert.Equal(Loopback, messages[0].remoteInfo.address);
            Assert.Equal(senderPort, messages[0].remoteInfo.port);
            Assert.Equal(port, messages[0].localInfo.port);
            Assert.Equal(new byte[] { 1, 2 }, messages[1].message);
            Assert.NotNull(error);
            Assert.True(closed);
            // Listeners and sockets are removed after the assertions because host state is shared
            // between tests.
            receiver.OffMessage();
            receiver.OffListening();
            receiver.OffClose();
            sender.OffError();
            sender.Close();
        }

        [Fact]
        public void UdpOffCallsRemoveTheGivenListenerOrAll()
        {
            KSUDPSocket socket = KS.CreateUDPSocket();
            // The reply mimics the host's JSON, keyed by the socket's private instanceID, so the
            // handler's callback methods can be fired without network traffic.
            string reply = JsonMapper.ToJson(new { callbackId = Private<string>(socket, "instanceID"), res = "{}" });
            KSSDKManagerHandler handler = KSSDKManagerHandler.Instance;
            AssertOffRules<GeneralCallbackResult>(socket.OnError, l => socket.OffError(l), () => handler._UDPSocketOnErrorCallback(reply));
            AssertOffRules<GeneralCallbackResult>(socket.OnClose, l => socket.OffClose(l), () => handler._UDPSocketOnCloseCallback(reply));
            AssertOffRules<GeneralCallbackResult>(socket.OnListening, l => socket.OffListening(l), () => handler._UDPSocketOnListeningCallback(reply));
            socket.Close();
        }

        [Fact]
        public void RakNetConnectsSendsReceivesAndPings()
        {
            // A plain UdpClient on a loopback port chosen by the OS stands in for the remote peer.
            // The 5000 ms receive timeout stops Receive from blocking for good.
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            peer.Client.ReceiveTimeout = 5000;
            RakNetProxy proxy = RakNetHandlerManger.instance.CreateInstance();
            var results = new List<ConnectionAttemptResult>();
            proxy.Connect(new ConnectParams { address = "localhost", remotePort = (ushort)((IPEndPoint)peer.Client.LocalEndPoint).Port }, results.Add);
            byte[] received = null;
            Action<RaKNetReceiveResult> once = null;
            // This listener removes itself while it is being dispatched. The assertion on received
            // shows that onReceive, added after it, still gets the datagram.
            once = r => proxy.OffReceive(once);
            Action<RaKNetReceiveResult> onReceive = r => received = r.BYTE;
            proxy.OnReceive(once);
            proxy.OnReceive(onReceive);
            proxy.Send(new byte[] { 1, 2, 3 }, 3);

            IPEndPoint from = null;
            // The peer must see exactly the three bytes that were sent, and from captures the
            // proxy's endpoint so the reply goes back to it.
            Assert.Equal(new byte[] { 1, 2, 3 }, peer.Receive(ref from));
            peer.Send(new byte[] { 4, 5 }, 2, from);
            Until(() => received != null);
            // -2 lies outside the asserted range of 0 to 5000, so the assertion fails unless the
            // ping callback ran.
            int ping = -2;
            proxy.GetLastPing(p => ping = p);
            Frames();

            // The list must hold only the start result; no further connect outcome is expected for
            // this peer.
            Assert.Equal(new[] { ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED }, results);
            Assert.Equal(new byte[] { 4, 5 }, received);
            Assert.InRange(ping, 0, 5000);
            proxy.OffReceive(onReceive);
            proxy.CloseConnection();
            proxy.Shutdown(0);
            proxy.Destroy();
        }

        [Fact]
        public void RakNetMapsConnectResultsAndFiresEachIdOnce()
        {
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            ushort port = (ushort)((IPEndPoint)peer.Client.LocalEndPoint).Port;
            RakNetProxy proxy = RakNetHandlerManger.instance.CreateInstance();
            var results = new List<ConnectionAttemptResult>();
            // The four connects are an empty address, an unresolvable name, a first real attempt
            // and a repeat to the same endpoint. Each one maps in order to the results asserted
            // below.
            proxy.Connect(new ConnectParams { address = "", remotePort = port }, results.Add);
            proxy.Connect(new ConnectParams { address = "no-such-host.invalid", remotePort = port }, results.Add);
            proxy.Connect(new ConnectParams { address = Loopback, remotePort = port }, results.Add);
            proxy.Connect(new ConnectParams { address = Loopback, remotePort = port }, results.Add);
            Frames();
            Assert.Equal(new[]
            {
                ConnectionAttemptResult.INVALID_PARAMETER,
                ConnectionAttemptResult.CANNOT_RESOLVE_DOMAIN_NAME,
                ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED,
                ConnectionAttemptResult.ALREADY_CONNECTED_TO_ENDPOINT
            }, results);

            // A code outside 0 to 4 maps to the last name; the host's own answer for that id then
            // finds nothing.
            int instance = Private<int>(proxy, "id");
            results.Clear();
            proxy.Connect(new ConnectParams { address = Loopback, remotePort = port }, results.Add);
            // CallbackId is read after Connect, so it names this connect request, and code 9 is
            // fed in through the static handler entry.
            KSSDKManagerHandler._RakNetOnConnectCallback(instance, Private<int>(typeof(RakNetProxy), "CallbackId"), 9);
            var pings = new List<int>();
            proxy.GetLastPing(pings.Add);
            // GetLastPing comes right before this read, so the id now names the ping request. 42
            // is delivered by hand, and the single expected value shows the host's own reply added
            // nothing.
            KSSDKManagerHandler._RakNetOnLastPingCallback(instance, Private<int>(typeof(RakNetProxy), "CallbackId"), 42);
            Frames();
            Assert.Equal(new[] { ConnectionAttemptResult.SECURITY_INITIALIZATION_FAILED }, results);
            Assert.Equal(new[] { 42 }, pings);
            proxy.Destroy();
        }
    }
}
