/*
 * Wraps natively imported network calls for Unity. RakNetHandlerManger creates RakNetProxy objects
 * from native instance ids and routes incoming receive, connect and ping callbacks to the proxy
 * with that id. Each proxy keeps the C# listeners and one-shot callbacks that those routed calls
 * invoke. KSUDPSocket does similar work for a UDP socket known by a string id: it keeps listeners
 * in static dictionaries keyed by that id, turns a native event subscription on when the first
 * listener for the event arrives, and turns it off when the last one leaves. The serializable
 * classes are the JSON shapes passed to native calls or handed to listeners.
 */
namespace IXBERO
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using UnityEngine;
    using LitJson;
    using System;
    /// <summary>
    /// Registry that maps native instance ids to proxies. Callbacks reach a proxy only through this
    /// map, so a proxy built directly with new RakNetProxy(id) instead of CreateInstance never
    /// receives them.
    /// </summary>
    public class RakNetHandlerManger
    {
        /// <summary>
        /// One shared instance, created when the class is first used. Routed callbacks must go
        /// through this object because the id map belongs to the instance.
        /// </summary>
        public static RakNetHandlerManger instance = new RakNetHandlerManger();
        /// <summary>
        /// Filled only by CreateInstance. No entry is ever removed here, so a destroyed proxy stays
        /// reachable by its id.
        /// </summary>
        private Dictionary<int, RakNetProxy> KSRakNetProxyDictionary = new Dictionary<int, RakNetProxy>();
        [DllImport("__Internal")]
        private static extern int KS_create_instance();

        /// <summary>
        /// Asks the native side for a new instance id, wraps it and registers it. If native returns
        /// an id that is already in the map, Dictionary.Add throws ArgumentException and the new
        /// proxy is not registered.
        /// </summary>
        public RakNetProxy CreateInstance()
        {
            int id = KS_create_instance();
            RakNetProxy proxy = new RakNetProxy(id);
            KSRakNetProxyDictionary.Add(id, proxy);
            return proxy;
        }
        /// <summary>
        /// Routes a native packet to the proxy registered under instanceId. The indexer throws
        /// KeyNotFoundException for any id that CreateInstance did not register, and the two
        /// methods below do the same.
        /// </summary>
        public void ReceiveCallback(int instanceId, byte[] buffer, int length)
        {
            RakNetProxy proxy = KSRakNetProxyDictionary[instanceId];
            if (proxy != null)
            {
                proxy.ReceiveCallback(buffer, length);
            }
        }
        /// <summary>
        /// callbackId is the value that Connect handed to native, and the proxy converts the
        /// integer result into an enum.
        /// </summary>
        public void ConnectCallback(int instanceId, int callbackId, int result)
        {
            RakNetProxy proxy = KSRakNetProxyDictionary[instanceId];
            if (proxy != null)
            {
                proxy.ConnectCallback(callbackId, result);
            }
        }
        /// <summary>
        /// Routes a ping reply the same way; the proxy passes result through as the latency value.
        /// </summary>
        public void LastPingCallback(int instanceId, int callbackId, int result)
        {
            RakNetProxy proxy = KSRakNetProxyDictionary[instanceId];
            if (proxy != null)
            {
                proxy.LastPingCallback(callbackId, result);
            }
        }
    }

    /// <summary>
    /// 网络通信服务
    /// </summary>
    public class RakNetProxy
    {
        /// <summary>
        /// Native instance id, passed as the first argument of every imported call this proxy
        /// makes.
        /// </summary>
        private int id;
        /// <summary>
        /// Static, so all proxies share one counter and a callback id is not reused across
        /// instances. Each pending connect or ping takes the next value, starting at 1.
        /// </summary>
        private static int CallbackId = 0;
        /// <summary>
        /// Receive listeners in subscription order. A delegate added twice appears twice and is
        /// called once per entry.
        /// </summary>
        private List<Action<RaKNetReceiveResult>> RakActionList = new List<Action<RaKNetReceiveResult>>();
        /// <summary>
        /// Pending connect callbacks keyed by callback id; an entry is removed as soon as its
        /// native result arrives.
        /// </summary>
        private Dictionary<int, Action<ConnectionAttemptResult>> connectActionDictionary = new Dictionary<int, Action<ConnectionAttemptResult>>();
        /// <summary>
        /// Pending ping callbacks, kept under the same one-shot rule as the connect table.
        /// </summary>
        private Dictionary<int, Action<int>> pingActionDictionary = new Dictionary<int, Action<int>>();
        [DllImport("__Internal")]
        private static extern void KS_connect(int instanceId, int callbackId, string param);
        [DllImport("__Internal")]
        private static extern void KS_send(int instanceId, byte[] buffer, int length, string param);
        [DllImport("__Internal")]
        private static extern void KS_getLastPing(int instanceId, int callbackId);
        [DllImport("__Internal")]
        private static extern void KS_closeConnection(int instanceId);
        [DllImport("__Internal")]
        private static extern void KS_onReceive(int instanceId);
        [DllImport("__Internal")]
        private static extern void KS_offReceive(int instanceId);
        [DllImport("__Internal")]
        private static extern void KS_destroy(int instanceId);
        [DllImport("__Internal")]
        private static extern void KS_shutdown(int instanceId, int option);
        public RakNetProxy(int id)
        {
            this.id = id;
        }
        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <param name="connect"></param>
        /// <param name="action"></param>
        public void Connect(ConnectParams connect, Action<ConnectionAttemptResult> action)
        {
            // The id is used up even when action is null, so native still gets a unique id, and
            // its later callback simply finds no entry.
            int callbackId = ++CallbackId;
            if (action != null)
            {
                this.connectActionDictionary.Add(callbackId, action);
            }
            // Unity's JsonUtility turns the public serializable fields of connect into the param
            // string.
            KS_connect(this.id, callbackId, JsonUtility.ToJson(connect));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        public void Send(byte[] buffer, int length)
        {
            // No per-send options are given; "{}" is an empty JSON object. length is forwarded
            // next to the array instead of being taken from buffer.Length.
            KS_send(this.id, buffer, length, "{}");
        }
        /// <summary>
        /// 获取网络延迟时间
        /// </summary>
        /// <param name="action"></param>
        public void GetLastPing(Action<int> action)
        {
            // Uses the same callback id scheme as Connect. The ping value arrives later through
            // LastPingCallback, not as a return value.
            int callbackId = ++CallbackId;
            if (action != null)
            {
                this.pingActionDictionary.Add(callbackId, action);
            }
            KS_getLastPing(this.id, callbackId);
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseConnection()
        {
            KS_closeConnection(this.id);
        }
        /// <summary>
        /// 销毁
        /// </summary>
        public void Destroy()
        {
            // Only the native side is told. This proxy stays in RakNetHandlerManger's map and
            // keeps its listeners.
            KS_destroy(this.id);
        }

        /// <summary>
        /// 同步关闭连接
        /// </summary>
        /// <param name="option"></param>
        public void Shutdown(int option)
        {
            // option is forwarded unchanged to the native shutdown call.
            KS_shutdown(this.id, option);
        }
        /// <summary>
        /// 接收数据包
        /// </summary>
        /// <param name="action"></param>
        public void OnReceive(Action<RaKNetReceiveResult> action)
        {
            // Native receiving is turned on only for the first listener; later ones are just
            // appended. For example, two OnReceive calls make a single KS_onReceive call.
            if (RakActionList.Count == 0)
            {
                KS_onReceive(this.id);
            }
            RakActionList.Add(action);
        }
        /// <summary>
        /// 取消接收数据包
        /// </summary>
        /// <param name="action"></param>
        public void OffReceive(Action<RaKNetReceiveResult> action)
        {
            // A null action removes every listener at once.
            if (action == null)
            {
                RakActionList.Clear();
            }
            else
            {
                // List.Remove drops only the first matching entry, so a delegate added twice must
                // be removed twice.
                RakActionList.Remove(action);
            }
            // Native receiving is turned off once the list is empty. This also runs when the list
            // was already empty, so a repeated OffReceive calls KS_offReceive again.
            if (RakActionList.Count == 0)
            {
                KS_offReceive(this.id);
            }
        }

        internal void ReceiveCallback(byte[] buffer, int length)
        {
            // The array is stored by reference, and length is passed on as native reported it,
            // without a check against BYTE.Length.
            RaKNetReceiveResult result = new RaKNetReceiveResult
            {
                BYTE = buffer,
                length = length
            };
            // Every listener gets the same result object and the same buffer, so a change one
            // handler makes is seen by the handlers after it. The loop runs over a copy, so a
            // handler may call OnReceive or OffReceive while a packet is dispatched.
            foreach (Action<RaKNetReceiveResult> item in RakActionList.ToArray())
            {
                item(result);
            }
        }
        internal void ConnectCallback(int callbackId, int result)
        {
            Action<ConnectionAttemptResult> action = null;
            // The lookup and removal happen before the call, so each callback id fires at most
            // once. A repeated native result with the same id finds nothing and is ignored.
            if (this.connectActionDictionary.ContainsKey(callbackId))
            {
                action = this.connectActionDictionary[callbackId];
                this.connectActionDictionary.Remove(callbackId);
            }
            if (action != null)
            {
                ConnectionAttemptResult connectionAttemptResult;
                // Native codes 0 to 4 map to named results. Any other code, for example 5 or -1,
                // becomes SECURITY_INITIALIZATION_FAILED.
                switch (result)
                {
                    case 0:
                        connectionAttemptResult = ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED;
                        break;
                    case 1:
                        connectionAttemptResult = ConnectionAttemptResult.INVALID_PARAMETER;
                        break;
                    case 2:
                        connectionAttemptResult = ConnectionAttemptResult.CANNOT_RESOLVE_DOMAIN_NAME;
                        break;
                    case 3:
                        connectionAttemptResult = ConnectionAttemptResult.ALREADY_CONNECTED_TO_ENDPOINT;
                        break;
                    case 4:
                        connectionAttemptResult = ConnectionAttemptResult.CONNECTION_ATTEMPT_ALREADY_IN_PROGRESS;
                        break;
                    default:
                        connectionAttemptResult = ConnectionAttemptResult.SECURITY_INITIALIZATION_FAILED;
                        break;
                }
                action(connectionAttemptResult);
            }
        }
        internal void LastPingCallback(int callbackId, int result)
        {
            Action<int> action = null;
            // Same one-shot lookup as ConnectCallback: the entry is taken out before the callback
            // runs.
            if (this.pingActionDictionary.ContainsKey(callbackId))
            {
                action = this.pingActionDictionary[callbackId];
                this.pingActionDictionary.Remove(callbackId);
            }
            if (action != null)
            {
                // The native value is handed to the caller unchanged.
                action(result);
            }
        }
    }

    /// <summary>
    /// Listener payload for RakNetProxy. length comes from native and is not derived from BYTE.
    /// </summary>
    public class RaKNetReceiveResult
    {
        public byte[] BYTE;
        public int length;
    }
    [System.Serializable]
    public class LocalInfo
    {
        public string address;
        public string family;
        public int port;
    }
    [System.Serializable]
    public class RemoteInfo
    {
        public string address;
        public string family;
        public int port;
    }
    [System.Serializable]
    public class UDPSocketBindParam
    {
        /// <summary>
        /// Nullable so that Bind can be called without a port.
        /// </summary>
        public int? port;
    }
    [System.Serializable]
    public class UDPSocketConnectOption
    {
        public string address;
        public int port;
    }
    [System.Serializable]
    public class UDPSocketOnMessageListenerResult
    {
        public LocalInfo localInfo;
        public byte[] message;
        public RemoteInfo remoteInfo;
    }
    [System.Serializable]
    public class UDPSocketSendOption
    {
        public string address;
        /// <summary>
        /// Declared as object so Send can accept either a string or a byte[]; Send rejects any
        /// other type.
        /// </summary>
        public object message;

        public int port;

        /// <summary>
        /// These nullable options are copied into UDPSocketSendParam and serialized with LitJson.
        /// </summary>
        public double? length;

        public double? offset;

        public bool? setBroadcast;
    }
    [System.Serializable]
    public class UDPSocketSendParam
    {
        public string address;
        public int port;
        public double? length;
        public double? offset;
        public bool? setBroadcast;
    }
    /// <summary>
    /// Wraps a native UDP socket known only by a string id; every method forwards that id.
    /// </summary>
    public class KSUDPSocket
    {
        /// <summary>
        /// The listener tables are static and keyed by socket id, so all KSUDPSocket objects built
        /// with the same id share one multicast delegate per event. This class adds an entry when
        /// it turns a native event on and removes it when it turns the event off.
        /// </summary>
        public static Dictionary<string, Action<GeneralCallbackResult>> OnCloseActionList = new Dictionary<string, Action<GeneralCallbackResult>>();
        public static Dictionary<string, Action<GeneralCallbackResult>> OnErrorActionList = new Dictionary<string, Action<GeneralCallbackResult>>();
        public static Dictionary<string, Action<GeneralCallbackResult>> OnListeningActionList = new Dictionary<string, Action<GeneralCallbackResult>>();
        public static Dictionary<string, Action<UDPSocketOnMessageListenerResult>> OnMessageActionList = new Dictionary<string, Action<UDPSocketOnMessageListenerResult>>();
        /// <summary>
        /// Used both as the dictionary key and as the first argument of every native call.
        /// </summary>
        private string instanceID;
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketClose(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketConnect(string socketId, string option);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOffError(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOffListening(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOffMessage(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOffClose(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOnClose(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOnError(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOnListening(string socketId);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketOnMessage(string socketId, bool needInfo);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketSendString(string socketId, string data, string param);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketSendBuffer(string socketId, byte[] buffer, int length, string param);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketSetTTL(string socketId, double ttl);
        [DllImport("__Internal")]
        private static extern void KS_UDPSocketWrite(string socketId);
        [DllImport("__Internal")]
        private static extern int KS_UDPSocketBind(string socketId, string port);

        public KSUDPSocket(string id)
        {
            instanceID = id;
        }

        /// <summary>
        /// 关闭UDPSocket
        /// </summary>
        public void Close()
        {
            KS_UDPSocketClose(instanceID);
        }

        /// <summary>
        /// 移除事件 OnClose 已订阅的回调函数，如果传入 listener，则只移除已订阅 listener ，未传入 listener，则移除所有已订阅的回调函数
        /// </summary>
        /// <param name="listener"></param>
        public void OffClose(Action<GeneralCallbackResult> listener = null)
        {
            // With no entry there are no listeners and the native event is already off, so nothing
            // is done.
            if (!OnCloseActionList.ContainsKey(instanceID))
            {
                return;
            }

            if (null != listener)
            {
                // Delegate subtraction removes the last occurrence of listener. A listener that
                // was never subscribed leaves the delegate unchanged.
                OnCloseActionList[instanceID] -= listener;
                // Removing the final listener leaves null, which drops the entry and turns native
                // close events off.
                if (OnCloseActionList[instanceID] == null)
                {
                    OnCloseActionList.Remove(instanceID);
                    KS_UDPSocketOffClose(instanceID);
                }
            }
            else
            {
                // When no listener is given, every close listener for this socket id goes at once.
                OnCloseActionList.Remove(instanceID);
                KS_UDPSocketOffClose(instanceID);
            }
        }

        /// <summary>
        /// 移除事件 OnError 已订阅的回调函数，如果传入 listener，则只移除已订阅 listener ，未传入 listener，则移除所有已订阅的回调函数
        /// </summary>
        /// <param name="listener"></param>
        public void OffError(Action<GeneralCallbackResult> listener = null)
        {
            if (!OnErrorActionList.ContainsKey(instanceID))
            {
                return;
            }

            if (null != listener)
            {
                // Same removal rule as OffClose: an emptied delegate turns native error events
                // off.
                OnErrorActionList[instanceID] -= listener;
                if (OnErrorActionList[instanceID] == null)
                {
                    OnErrorActionList.Remove(instanceID);
                    KS_UDPSocketOffError(instanceID);
                }
            }
            else
            {
                OnErrorActionList.Remove(instanceID);
                KS_UDPSocketOffError(instanceID);
            }
        }

        /// <summary>
        /// 移除事件 OnListening 已订阅的回调函数，如果传入 listener，则只移除已订阅 listener ，未传入 listener，则移除所有已订阅的回调函数
        /// </summary>
        /// <param name="listener"></param>
        public void OffListening(Action<GeneralCallbackResult> listener = null)
        {
            if (!OnListeningActionList.ContainsKey(instanceID))
            {
                return;
            }

            if (null != listener)
            {
                // Same removal rule as OffClose, here for listening events.
                OnListeningActionList[instanceID] -= listener;
                if (OnListeningActionList[instanceID] == null)
                {
                    OnListeningActionList.Remove(instanceID);
                    KS_UDPSocketOffListening(instanceID);
                }
            }
            else
            {
                OnListeningActionList.Remove(instanceID);
                KS_UDPSocketOffListening(instanceID);
            }
        }

        /// <summary>
        /// 移除事件 OnMessage 已订阅的回调函数，如果传入 listener，则只移除已订阅 listener ，未传入 listener，则移除所有已订阅的回调函数
        /// </summary>
        /// <param name="listener"></param>
        public void OffMessage(Action<UDPSocketOnMessageListenerResult> listener = null)
        {
            if (!OnMessageActionList.ContainsKey(instanceID))
            {
                return;
            }

            if (null != listener)
            {
                // Same removal rule as OffClose; the native message subscription ends with the
                // last listener.
                OnMessageActionList[instanceID] -= listener;
                if (OnMessageActionList[instanceID] == null)
                {
                    OnMessageActionList.Remove(instanceID);
                    KS_UDPSocketOffMessage(instanceID);
                }
            }
            else
            {
                OnMessageActionList.Remove(instanceID);
                KS_UDPSocketOffMessage(instanceID);
            }
        }

        /// <summary>
        /// 监听 UDPSocket 关闭事件
        /// </summary>
        /// <param name="listener"></param>
        public void OnClose(Action<GeneralCallbackResult> listener)
        {
            // Only the first listener for this socket id triggers a native subscription; later
            // ones are combined into the existing delegate.
            if (OnCloseActionList.ContainsKey(instanceID))
            {
                OnCloseActionList[instanceID] += listener;
            }
            else
            {
                OnCloseActionList.Add(instanceID, listener);

                KS_UDPSocketOnClose(instanceID);
            }
        }

        /// <summary>
        /// 监听 UDPSocket 错误事件
        /// </summary>
        /// <param name="listener"></param>
        public void OnError(Action<GeneralCallbackResult> listener)
        {
            // Same first-listener rule as OnClose, for error events.
            if (OnErrorActionList.ContainsKey(instanceID))
            {
                OnErrorActionList[instanceID] += listener;
            }
            else
            {
                OnErrorActionList.Add(instanceID, listener);

                KS_UDPSocketOnError(instanceID);
            }
        }

        /// <summary>
        /// 监听 UDPSocket 开始监听事件
        /// </summary>
        /// <param name="listener"></param>
        public void OnListening(Action<GeneralCallbackResult> listener)
        {
            if (OnListeningActionList.ContainsKey(instanceID))
            {
                OnListeningActionList[instanceID] += listener;
            }
            else
            {
                OnListeningActionList.Add(instanceID, listener);

                KS_UDPSocketOnListening(instanceID);
            }
        }

        /// <summary>
        /// 监听 UDPSocket 接收消息事件
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="needInfo"></param>
        public void OnMessage(Action<UDPSocketOnMessageListenerResult> listener, bool needInfo = false)
        {
            // needInfo reaches native only together with the first listener. A later OnMessage
            // with a different needInfo does not change the existing subscription.
            if (OnMessageActionList.ContainsKey(instanceID))
            {
                OnMessageActionList[instanceID] += listener;
            }
            else
            {
                OnMessageActionList.Add(instanceID, listener);

                KS_UDPSocketOnMessage(instanceID, needInfo);
            }
        }

        /// <summary>
        /// 向 UDPSocket 发送消息
        /// </summary>
        /// <param name="option"></param>
        public void Send(UDPSocketSendOption option)
        {
            // The runtime type picks the native call. A null message matches neither test and
            // falls through to the error branch.
            if (option.message is string)
            {
                // LitJson builds the options JSON from a copy of every field except message.
                var param = JsonMapper.ToJson(new UDPSocketSendParam
                {
                    address = option.address,
                    port = option.port,
                    length = option.length,
                    offset = option.offset,
                    setBroadcast = option.setBroadcast
                });
                KS_UDPSocketSendString(instanceID, option.message as string, param);
            }
            else if (option.message is byte[])
            {
                var param = JsonMapper.ToJson(new UDPSocketSendParam
                {
                    address = option.address,
                    port = option.port,
                    length = option.length,
                    offset = option.offset,
                    setBroadcast = option.setBroadcast
                });
                // The full array length is passed as the separate length argument, while the
                // optional length and offset travel inside param.
                KS_UDPSocketSendBuffer(instanceID, option.message as byte[], (option.message as byte[]).Length, param);
            }
            else
            {
                // Any other message type logs an error and nothing is sent.
                Debug.LogError("Wrong data type in Send!");
            }
        }

        /// <summary>
        /// UDPSocket 绑定端口号
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public int Bind(int? port = null)
        {
            // The port, possibly null, is wrapped in JSON, and the native int result is returned
            // unchanged.
            return KS_UDPSocketBind(instanceID, JsonMapper.ToJson(new UDPSocketBindParam { port = port }));
        }
    }
}
