// Stand-in for the host app, which can't be had here; it is not the SDK. It answers the SDK's
// [DllImport("__Internal")] entry points, which KSHost.c forwards to the [UnmanagedCallersOnly]
// methods of this class, from the SDK's input: real storage, real files, real UDP sockets. Replies
// are queued and delivered when the host program pumps a frame, through the Unity stand-in's
// GameObject.Find("KSSDKManagerHandler").SendMessage, never inside the call that asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using LitJson;
using UnityEngine;

namespace HostStandIn
{
    public static partial class KSHost
    {
        [DllImport("__Internal")]
        private static extern void KSHost_Bind(string name, IntPtr to);

        private static readonly Queue<Action> replies = new Queue<Action>();
        /// <summary>
        /// Events the SDK has subscribed to, such as "show" or "Message 3" for a socket's messages.
        /// </summary>
        private static readonly HashSet<string> subscribed = new HashSet<string>();
        /// <summary>
        /// The delegates behind the registered function pointers, kept alive as the host keeps what
        /// it is handed.
        /// </summary>
        private static readonly List<Delegate> registered = new List<Delegate>();
        private static IntPtr udpMessageCallback, rakMessageCallback, rakConnectCallback, rakPingCallback;
        private static int nextId;

        /// <summary>
        /// The folder the host keeps its data in: KS_HOST_DATA, or a temp folder by default.
        /// </summary>
        public static string DataPath { get; private set; }

        /// <summary>
        /// Where the launch put the player: its scene and the query it carried.
        /// </summary>
        public static string LaunchScene = "1001";
        public static Dictionary<string, string> LaunchQuery = new Dictionary<string, string>();

        /// <summary>
        /// The system info this machine can't tell; system, and language where it has one, come
        /// from the machine.
        /// </summary>
        public static Dictionary<string, object> SystemSettings = new Dictionary<string, object>
        {
            ["language"] = "en",
            ["brand"] = "stand-in",
            ["model"] = "stand-in",
            ["platform"] = "devtools",
            ["version"] = "1.0.0",
            ["pixelRatio"] = 1.0,
            ["screenWidth"] = 1280.0,
            ["screenHeight"] = 720.0,
            ["windowWidth"] = 1280.0,
            ["windowHeight"] = 720.0,
        };

        /// <summary>
        /// The host program's start: opens the data folder and binds every entry point.
        /// </summary>
        public static void Bind()
        {
            DataPath = Environment.GetEnvironmentVariable("KS_HOST_DATA") ?? Path.Combine(Path.GetTempPath(), "ks-host");
            Directory.CreateDirectory(Path.Combine(DataPath, "usr"));
            LoadStorage();
            foreach (MethodInfo method in typeof(KSHost).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (method.IsDefined(typeof(UnmanagedCallersOnlyAttribute)))
                {
                    KSHost_Bind(method.Name, method.MethodHandle.GetFunctionPointer());
                }
            }
        }

        /// <summary>
        /// One frame: delivers the replies queued before it, then hands on waiting datagrams.
        /// </summary>
        public static void Pump()
        {
            for (int n = replies.Count; n > 0; n--)
            {
                replies.Dequeue()();
            }
            PollSockets();
        }

        /// <summary>
        /// The app goes to the background, then comes back.
        /// </summary>
        public static void HideApp()
        {
            Event("hide", "_OnHideCallback", new { errMsg = "onHide" });
        }

        public static void ShowApp()
        {
            Event("show", "_OnShowCallback", Launch());
        }

        private static void Send(string method, object value)
        {
            replies.Enqueue(() =>
            {
                GameObject handler = GameObject.Find("KSSDKManagerHandler");
                if (handler == null)
                {
                    Debug.LogError("SendMessage: object KSSDKManagerHandler not found!");
                    return;
                }
                handler.SendMessage(method, value);
            });
        }

        private static void Json(string method, object payload)
        {
            Send(method, JsonMapper.ToJson(payload));
        }

        private static void Event(string name, string method, object payload)
        {
            if (subscribed.Contains(name))
            {
                Json(method, payload);
            }
        }

        /// <summary>
        /// The request/reply envelope: success with res, or fail when failMsg is given, then complete.
        /// </summary>
        private static void Answer(string method, object callbackId, object res, string failMsg = null)
        {
            string errMsg = failMsg ?? method + ":ok";
            string type = failMsg == null ? "success" : "fail";
            Json(method, new { callbackId, type, res = JsonMapper.ToJson(failMsg == null && res != null ? res : new { errMsg }) });
            Json(method, new { callbackId, type = "complete", res = JsonMapper.ToJson(new { errMsg }) });
        }

        private static string NewId()
        {
            return (++nextId).ToString(CultureInfo.InvariantCulture);
        }

        private static string S(IntPtr text)
        {
            return Marshal.PtrToStringUTF8(text);
        }

        /// <summary>
        /// A string for the SDK; its marshaller frees it.
        /// </summary>
        private static IntPtr R(string text)
        {
            return Marshal.StringToCoTaskMemUTF8(text);
        }

        private static JsonData Conf(IntPtr json)
        {
            return JsonMapper.ToObject(S(json));
        }

        private static JsonData Field(JsonData data, string key)
        {
            return data.ContainsKey(key) ? data[key] : null;
        }

        private static string Text(JsonData data, string key)
        {
            return Field(data, key)?.ToString();
        }

        private static double Num(JsonData data, string key, double otherwise)
        {
            JsonData value = Field(data, key);
            return value == null ? otherwise : value.IsDouble ? (double)value : value.IsLong ? (long)value : (int)value;
        }

        /// <summary>
        /// For a pointer that was made from a delegate, .NET gives that delegate back; holding it
        /// keeps the pointer valid.
        /// </summary>
        private static IntPtr Keep(IntPtr callback)
        {
            registered.Add(Marshal.GetDelegateForFunctionPointer(callback, typeof(Action)));
            return callback;
        }

        [UnmanagedCallersOnly]
        private static void KS_RegisterUDPSocketOnMessageCallback(IntPtr callback) => udpMessageCallback = Keep(callback);

        [UnmanagedCallersOnly]
        private static void KS_RegisterRadNetOnMessageCallback(IntPtr callback) => rakMessageCallback = Keep(callback);

        [UnmanagedCallersOnly]
        private static void KS_RegisterRadNetOnConnectCallback(IntPtr callback) => rakConnectCallback = Keep(callback);

        [UnmanagedCallersOnly]
        private static void KS_RegisterRadNetOnLastPingCallback(IntPtr callback) => rakPingCallback = Keep(callback);

        [UnmanagedCallersOnly]
        private static void KSInitializeSDK(IntPtr version) => Send("Inited", 1);

        private static object Launch()
        {
            return new { showFrom = LaunchScene, scene = LaunchScene, query = LaunchQuery };
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSGetLaunchOptionSync() => R(JsonMapper.ToJson(Launch()));

        [UnmanagedCallersOnly]
        private static IntPtr KSGetUserDataPath() => R(Path.Combine(DataPath, "usr"));

        private static Dictionary<string, object> SystemInfo()
        {
            var info = new Dictionary<string, object>(SystemSettings) { ["system"] = RuntimeInformation.OSDescription };
            if (CultureInfo.CurrentUICulture.Name != "")
            {
                info["language"] = CultureInfo.CurrentUICulture.Name;
            }
            return info;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_GetSystemInfoSync() => R(JsonMapper.ToJson(SystemInfo()));

        [UnmanagedCallersOnly]
        private static void KS_GetSystemInfo(IntPtr conf, IntPtr id) => Answer("GetSystemInfoCallback", S(id), SystemInfo());

        [UnmanagedCallersOnly]
        private static void KS_OnShow() => subscribed.Add("show");

        [UnmanagedCallersOnly]
        private static void KS_OffShow() => subscribed.Remove("show");

        [UnmanagedCallersOnly]
        private static void KS_OnHide() => subscribed.Add("hide");

        [UnmanagedCallersOnly]
        private static void KS_OffHide() => subscribed.Remove("hide");
    }
}
