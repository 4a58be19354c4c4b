// Stand-in for the host app's UDP sockets and RakNet connections, over real UDP sockets of this
// machine; RakNet traffic goes as plain datagrams to the connected endpoint. Not the SDK.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using LitJson;

namespace HostStandIn
{
    public static unsafe partial class KSHost
    {
        private class Udp
        {
            public Socket socket = NewSocket();
            public bool needInfo;
        }

        private class Rak
        {
            public Socket socket;
            public IPEndPoint remote;
            public bool receive;
            public long sentAt;
            public int lastPing = -1;
        }

        private static readonly Dictionary<string, Udp> udps = new Dictionary<string, Udp>();
        private static readonly Dictionary<int, Rak> raks = new Dictionary<int, Rak>();
        private static readonly byte[] datagram = new byte[65536];

        private static Socket NewSocket()
        {
            return new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        /// <summary>
        /// The address's first IPv4 address, or null when it does not resolve.
        /// </summary>
        private static IPAddress Resolve(string address)
        {
            try
            {
                return Dns.GetHostAddresses(address).FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
                return null;
            }
        }

        private static void UdpEvent(string id, string name, string errMsg)
        {
            Event(name + " " + id, "_UDPSocketOn" + name + "Callback", new { callbackId = id, res = JsonMapper.ToJson(new { errMsg }) });
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_CreateUDPSocket()
        {
            string id = NewId();
            udps.Add(id, new Udp());
            return R(id);
        }

        /// <summary>
        /// Binds the port asked for, or any free one for null or 0, and returns it.
        /// </summary>
        [UnmanagedCallersOnly]
        private static int KS_UDPSocketBind(IntPtr id, IntPtr conf)
        {
            string socketId = S(id);
            try
            {
                Socket socket = udps[socketId].socket;
                socket.Bind(new IPEndPoint(IPAddress.Any, (int)Num(Conf(conf), "port", 0)));
                UdpEvent(socketId, "Listening", "bind:ok");
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
            catch (Exception e)
            {
                UdpEvent(socketId, "Error", "bind:fail " + e.Message);
                return 0;
            }
        }

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketClose(IntPtr id)
        {
            Udp udp;
            if (udps.Remove(S(id), out udp))
            {
                udp.socket.Close();
                UdpEvent(S(id), "Close", "close:ok");
            }
        }

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOnListening(IntPtr id) => subscribed.Add("Listening " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOffListening(IntPtr id) => subscribed.Remove("Listening " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOnError(IntPtr id) => subscribed.Add("Error " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOffError(IntPtr id) => subscribed.Remove("Error " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOnClose(IntPtr id) => subscribed.Add("Close " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOffClose(IntPtr id) => subscribed.Remove("Close " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOnMessage(IntPtr id, int needInfo)
        {
            subscribed.Add("Message " + S(id));
            Udp udp;
            if (udps.TryGetValue(S(id), out udp))
            {
                udp.needInfo = needInfo != 0;
            }
        }

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketOffMessage(IntPtr id) => subscribed.Remove("Message " + S(id));

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketSendString(IntPtr id, IntPtr data, IntPtr param) => UdpSend(S(id), Encoding.UTF8.GetBytes(S(data)), param);

        [UnmanagedCallersOnly]
        private static void KS_UDPSocketSendBuffer(IntPtr id, IntPtr buffer, int length, IntPtr param)
        {
            byte[] data = new byte[length];
            Marshal.Copy(buffer, data, 0, length);
            UdpSend(S(id), data, param);
        }

        /// <summary>
        /// Sends length bytes from offset (all by default) to the address and port of the param.
        /// </summary>
        private static void UdpSend(string id, byte[] data, IntPtr param)
        {
            try
            {
                JsonData send = Conf(param);
                Socket socket = udps[id].socket;
                JsonData broadcast = Field(send, "setBroadcast");
                if (broadcast != null)
                {
                    socket.EnableBroadcast = (bool)broadcast;
                }
                int offset = (int)Num(send, "offset", 0);
                int length = (int)Num(send, "length", data.Length - offset);
                IPAddress address = Resolve(Text(send, "address"));
                if (address == null)
                {
                    throw new SocketException((int)SocketError.HostNotFound);
                }
                socket.SendTo(data, offset, length, SocketFlags.None, new IPEndPoint(address, (int)Num(send, "port", 0)));
            }
            catch (Exception e)
            {
                UdpEvent(id, "Error", "send:fail " + e.Message);
            }
        }

        /// <summary>
        /// The info block DeserializeLocalInfo reads: address and family, each after its int32
        /// length, then the int32 port. The caller frees it.
        /// </summary>
        private static IntPtr Info(EndPoint endPoint)
        {
            IPEndPoint ip = (IPEndPoint)endPoint;
            byte[] address = Encoding.UTF8.GetBytes(ip.Address.ToString());
            byte[] family = Encoding.UTF8.GetBytes(ip.AddressFamily == AddressFamily.InterNetworkV6 ? "IPv6" : "IPv4");
            IntPtr block = Marshal.AllocHGlobal(12 + address.Length + family.Length);
            Marshal.WriteInt32(block, address.Length);
            Marshal.Copy(address, 0, block + 4, address.Length);
            Marshal.WriteInt32(block + 4 + address.Length, family.Length);
            Marshal.Copy(family, 0, block + 8 + address.Length, family.Length);
            Marshal.WriteInt32(block + 8 + address.Length + family.Length, ip.Port);
            return block;
        }

        /// <summary>
        /// Hands each waiting datagram to the registered message callback, for sockets whose
        /// messages the SDK listens to.
        /// </summary>
        private static void PollSockets()
        {
            foreach (KeyValuePair<string, Udp> item in udps.ToList())
            {
                Socket socket = item.Value.socket;
                while (udpMessageCallback != IntPtr.Zero && udps.ContainsKey(item.Key) && subscribed.Contains("Message " + item.Key)
                    && socket.IsBound && socket.Available > 0)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int size = socket.ReceiveFrom(datagram, ref from);
                    IntPtr local = item.Value.needInfo ? Info(socket.LocalEndPoint) : IntPtr.Zero;
                    IntPtr remote = item.Value.needInfo ? Info(from) : IntPtr.Zero;
                    IntPtr id = R(item.Key);
                    fixed (byte* message = datagram)
                    {
                        ((delegate* unmanaged<IntPtr, byte*, int, IntPtr, IntPtr, void>)udpMessageCallback)(id, message, size, local, remote);
                    }
                    Marshal.FreeCoTaskMem(id);
                    Marshal.FreeHGlobal(local);
                    Marshal.FreeHGlobal(remote);
                }
            }
            foreach (KeyValuePair<int, Rak> item in raks.ToList())
            {
                Rak rak = item.Value;
                try
                {
                    while (rakMessageCallback != IntPtr.Zero && rak.receive && rak.socket != null && rak.socket.Available > 0)
                    {
                        int size = rak.socket.Receive(datagram);
                        if (rak.sentAt != 0)
                        {
                            rak.lastPing = (int)Stopwatch.GetElapsedTime(rak.sentAt).TotalMilliseconds;
                        }
                        fixed (byte* message = datagram)
                        {
                            ((delegate* unmanaged<int, byte*, int, void>)rakMessageCallback)(item.Key, message, size);
                        }
                    }
                }
                catch (SocketException)
                {
                    // The endpoint refused an earlier datagram; nothing waits to be read.
                }
            }
        }

        [UnmanagedCallersOnly]
        private static int KS_create_instance()
        {
            int id = raks.Count + 1;
            raks.Add(id, new Rak());
            return id;
        }

        /// <summary>
        /// 1 for an empty address or port 0, 2 when the address does not resolve, 3 when already
        /// connected to that endpoint, else 0; answered on the next frame.
        /// </summary>
        [UnmanagedCallersOnly]
        private static void KS_connect(int instance, int callbackId, IntPtr param)
        {
            JsonData connect = Conf(param);
            string address = Text(connect, "address");
            int port = (int)Num(connect, "remotePort", 0);
            Rak rak = raks[instance];
            IPAddress ip = null;
            int result;
            // These results follow RakNet's connection attempt codes. In RakNet, 0 means only that
            // the attempt has started, and acceptance or failure arrives later from the peer. Here
            // 0 follows a local UDP connect that sends nothing to the peer, and no later
            // acceptance or failure is ever reported.
            if (string.IsNullOrEmpty(address) || port == 0)
            {
                result = 1;
            }
            else if ((ip = Resolve(address)) == null)
            {
                result = 2;
            }
            else if (new IPEndPoint(ip, port).Equals(rak.remote))
            {
                result = 3;
            }
            else
            {
                rak.socket = rak.socket ?? NewSocket();
                rak.remote = new IPEndPoint(ip, port);
                rak.socket.Connect(rak.remote);
                result = 0;
            }
            replies.Enqueue(() => ((delegate* unmanaged<int, int, int, void>)rakConnectCallback)(instance, callbackId, result));
        }

        [UnmanagedCallersOnly]
        private static void KS_send(int instance, IntPtr buffer, int length, IntPtr param)
        {
            Rak rak = raks[instance];
            if (rak.socket == null)
            {
                return;
            }
            // param is ignored, and the bytes go out as one datagram with no resend or ordering.
            // RakNet instead offers reliable and ordered send modes. A send error is only logged.
            byte[] data = new byte[length];
            Marshal.Copy(buffer, data, 0, length);
            try
            {
                rak.socket.Send(data);
                rak.sentAt = Stopwatch.GetTimestamp();
            }
            catch (SocketException e)
            {
                UnityEngine.Debug.LogError("KS_send: " + e.Message);
            }
        }

        [UnmanagedCallersOnly]
        private static void KS_getLastPing(int instance, int callbackId)
        {
            // lastPing is the time from the latest send to the latest datagram received after it,
            // and it stays -1 until a reply follows a send. RakNet's ping is instead measured by
            // RakNet's own ping exchanges with the peer.
            int ping = raks[instance].lastPing;
            replies.Enqueue(() => ((delegate* unmanaged<int, int, int, void>)rakPingCallback)(instance, callbackId, ping));
        }

        [UnmanagedCallersOnly]
        private static void KS_onReceive(int instance) => raks[instance].receive = true;

        [UnmanagedCallersOnly]
        private static void KS_offReceive(int instance) => raks[instance].receive = false;

        private static void Disconnect(int instance)
        {
            Rak rak = raks[instance];
            rak.socket?.Close();
            rak.socket = null;
            rak.remote = null;
        }

        [UnmanagedCallersOnly]
        private static void KS_closeConnection(int instance) => Disconnect(instance);

        /// <summary>
        /// option is ignored, and only this instance's connection is dropped, so the same instance
        /// can connect again at once. After a RakNet shutdown, the peer must be started again
        /// before it can connect.
        /// </summary>
        [UnmanagedCallersOnly]
        private static void KS_shutdown(int instance, int option) => Disconnect(instance);

        [UnmanagedCallersOnly]
        private static void KS_destroy(int instance) => Disconnect(instance);
    }
}
