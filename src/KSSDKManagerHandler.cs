/*
 * Acts as the Unity-side hub of the platform SDK. A single `DontDestroyOnLoad` MonoBehaviour
 * declares the native `__Internal` imports and receives the string messages the native side sends
 * back. Asynchronous calls follow one pattern. A request stores a copy of its success, fail and
 * complete delegates in a dictionary under an id from GetCallbackId. It serializes the option
 * without its delegates and passes both to native code. A matching callback method later finds the
 * entry by id, runs the right delegate and removes the entry once all three are spent. Synchronous
 * calls convert the native return value directly. Event methods register natively only for the
 * first listener. Many callbacks for keyboard, login, files, ads, pay, share and RakNet are
 * forwarded to other classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Scripting;
using LitJson;
using UnityEngine;
namespace IXBERO {
	/// <summary>
	/// InitSDK must run before native callbacks are expected, because it registers the static
	/// delegates the native side calls into.
	/// </summary>
	public class KSSDKManagerHandler : MonoBehaviour{
        /// <summary>
        /// Set by the Instance getter and cleared in OnDestroy, so a destroyed handler is rebuilt
        /// on the next access.
        /// </summary>
        private static KSSDKManagerHandler instance;
        /// <summary>
        /// Stored by InitSDK and run by Inited once the native side reports that initialization has
        /// finished.
        /// </summary>
        private System.Action<int> initCallback;
        /// <summary>
        /// Receives Application.unityVersion from InitSDK.
        /// </summary>
        [DllImport("__Internal",EntryPoint="KSInitializeSDK")]
        private static extern void KSInitializeSDK(string s);
        [DllImport("__Internal",EntryPoint="KSPointer_stringify_adaptor")][Preserve]
        private static extern string KSPointer_stringify_adaptor();
        [DllImport("__Internal",EntryPoint="KSGetLaunchOptionSync")]
        private static extern string KSGetLaunchOptionSync();
        [DllImport("__Internal",EntryPoint="KSStorageSetIntSync")]
        private static extern void KSStorageSetIntSync(string key,int value);
        [DllImport("__Internal",EntryPoint="KSStorageGetIntSync")]
        private static extern int  KSStorageGetIntSync(string key,int defaultValue);
        [DllImport("__Internal",EntryPoint="KSStorageSetStringSync")]
        private static extern void KSStorageSetStringSync(string key,string value);
        [DllImport("__Internal",EntryPoint="KSStorageGetStringSync")]
        private static extern string KSStorageGetStringSync(string key,string defaultValue);
        [DllImport("__Internal",EntryPoint="KSStorageSetFloatSync")]
        private static extern void KSStorageSetFloatSync(string key,float value);
        [DllImport("__Internal",EntryPoint="KSStorageGetFloatSync")]
        private static extern float KSStorageGetFloatSync(string key,float defaultValue);
        [DllImport("__Internal",EntryPoint="KSStorageDeleteAllSync")]
        private static extern void KSStorageDeleteAllSync();
        [DllImport("__Internal",EntryPoint="KSStorageDeleteKeySync")]
        private static extern void KSStorageDeleteKeySync(string key);
        [DllImport("__Internal",EntryPoint="KSStorageHasKeySync")]
        private static extern bool KSStorageHasKeySync(string key);
        [DllImport("__Internal",EntryPoint="KS_GetStorageInfo")]
        private static extern void KS_GetStorageInfo(string conf, string callbackId);
        [DllImport("__Internal",EntryPoint="KS_GetStorageInfoSync")]
        private static extern string KS_GetStorageInfoSync();
        [DllImport("__Internal",EntryPoint="KS_SetStorageSync")]
        private static extern void KS_SetStorageSync(string key, string data);
        [DllImport("__Internal",EntryPoint="KS_GetStorageSync")]
        private static extern string KS_GetStorageSync(string key);
        [DllImport("__Internal",EntryPoint="KS_RemoveStorage")]
        private static extern void KS_RemoveStorage(string conf, string callbackId);
        [DllImport("__Internal",EntryPoint="KS_RemoveStorageSync")]
        private static extern void KS_RemoveStorageSync(string key);
        [DllImport("__Internal",EntryPoint="KS_GetSystemInfoSync")]
        private static extern string KS_GetSystemInfoSync();
        [DllImport("__Internal",EntryPoint="KS_GetSystemInfo")]
        private static extern void KS_GetSystemInfo(string conf, string callbackId);
        [DllImport("__Internal", EntryPoint = "KSGetUserDataPath")]
        private static extern string KSGetUserDataPath();
        [DllImport("__Internal", EntryPoint = "KS_OnHide")]
        private static extern void KS_OnHide();
        [DllImport("__Internal", EntryPoint = "KS_OffHide")]
        private static extern void KS_OffHide();
        [DllImport("__Internal", EntryPoint = "KS_OnShow")]
        private static extern void KS_OnShow();
        [DllImport("__Internal", EntryPoint = "KS_OffShow")]
        private static extern void KS_OffShow();
        [DllImport("__Internal", EntryPoint = "KS_CreateUDPSocket")]
        private static extern string KS_CreateUDPSocket();
        /// <summary>
        /// These registration imports take managed delegates that native code calls directly. The
        /// methods passed in are static and marked MonoPInvokeCallback, which AOT builds need for
        /// such reverse calls.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "KS_RegisterUDPSocketOnMessageCallback")]
        public static extern void KS_RegisterUDPSocketOnMessageCallback(UDPSocketOnMessageCallback callback);
        [DllImport("__Internal", EntryPoint = "KS_RegisterRadNetOnMessageCallback")]
        public static extern void KS_RegisterRakNetOnMessageCallback(RakNetOnMessageCallback callback);
        [DllImport("__Internal", EntryPoint = "KS_RegisterRadNetOnConnectCallback")]
        public static extern void KS_RegisterRakNetOnConnectCallback(RakNetOnConnectCallback callback);
        [DllImport("__Internal", EntryPoint = "KS_RegisterRadNetOnLastPingCallback")]
        public static extern void KS_RegisterRakNetOnLastPingCallback(RakNetOnLastPingCallback callback);
        /// <summary>
        /// Every socket created through CreateUDPSocket, keyed by the instance id the native side
        /// returned.
        /// </summary>
        private Dictionary<string, KSUDPSocket> KSUDPSocketDictionary = new Dictionary<string, KSUDPSocket>();

        /// <summary>
        /// Signatures native code uses when calling back. Message payloads arrive as a pointer plus
        /// a byte count, not as managed arrays.
        /// </summary>
        public delegate void RakNetOnConnectCallback(int instanceID, int callbackId, int result);
        public delegate void RakNetOnLastPingCallback(int instanceID, int callbackId, int result);
        public delegate void RakNetOnMessageCallback(int instanceID, IntPtr messagePtr, int messageSize);
        public delegate void UDPSocketOnMessageCallback(string instanceID, IntPtr messagePtr, int messageSize, IntPtr localInfoPtr, IntPtr remoteInfoPtr);

        public static KSSDKManagerHandler Instance
        {
            get
            {
                // Created on first use as a new GameObject named after this type, and kept across
                // scene loads.
                if (instance == null)
                {
                    // Outside play mode no GameObject is created and null is returned, so callers
                    // must handle null in the editor.
                    if (!Application.isPlaying)
                    {
                        Debug.LogError("不支持在非播放模式下调用KS接口");
                        return null;
                    }
                    var go = new GameObject(typeof(KSSDKManagerHandler).Name);
                    instance = go.AddComponent<KSSDKManagerHandler>();
                    DontDestroyOnLoad(instance.gameObject);
                }

                return instance;
            }
        }

        protected void OnDestroy()
        {
            // Clears the static reference so Instance does not keep returning a destroyed
            // component.
            if(instance != null){
                instance = null;
            }
        }
        public void InitSDK(System.Action<int> callback){
            // All four native callbacks are registered before the SDK is initialized, so messages
            // that arrive during or right after initialization already have a handler.
            KS_RegisterRakNetOnMessageCallback(_RakNetOnMessageCallback);
            KS_RegisterRakNetOnConnectCallback(_RakNetOnConnectCallback);
            KS_RegisterRakNetOnLastPingCallback(_RakNetOnLastPingCallback);
            KS_RegisterUDPSocketOnMessageCallback(_UDPSocketOnMessageCallback);
            this.initCallback = callback;
            // The result comes back later through Inited, which runs the callback stored on the
            // line above.
            KSInitializeSDK(Application.unityVersion);
        }
        //创建唯一id
        public static string GetCallbackId<T>(Dictionary<string,T> dict){
            // Builds an id from the dictionary size plus a random fraction in [0, 1], turned into
            // a string. For example, with 2 entries and a draw of 0.25 the id is the text of 2.25.
            // On a collision, count is raised and a new fraction drawn until the key is free.
            int count = dict.Count;
            string callbackId = (count + UnityEngine.Random.value).ToString();
            while(dict.ContainsKey(callbackId)){
                count++;
                callbackId = (count + UnityEngine.Random.value).ToString();
            }
            return callbackId;
        }
        /// <summary>
        /// Runs the callback stored by InitSDK with the code reported by the native side, so
        /// InitSDK has to have been called first.
        /// </summary>
        public void Inited(int code){
            this.initCallback(code);
        }

        #region KSBase
        /// <summary>
        /// These three maps are created on the first request of their kind. Until then the matching
        /// callback methods return without doing anything.
        /// </summary>
        private Dictionary<string, GetSystemInfoOption> GetSystemInfoOptionList;
        private Dictionary<string, GetStorageInfoOption> GetStorageInfoOptionList;
        private Dictionary<string, RemoveStorageOption> RemoveStorageOptionList;
        
        /// <summary>
        /// Routes a native reply for GetStorageInfo. The message's type picks the delegate and its
        /// res is parsed into that delegate's argument type.
        /// </summary>
        public void GetStorageInfoCallback(string msg){
            if(!string.IsNullOrEmpty(msg) && GetStorageInfoOptionList != null){
                KSJSCallback callback = JsonMapper.ToObject<KSJSCallback>(msg);
                string callbackId = callback.callbackId;
                string type = callback.type;
                // A null res becomes an empty string before parsing, unlike the keyboard handlers,
                // which substitute "{}".
                string res = callback.res ?? "";
                if(GetStorageInfoOptionList.ContainsKey(callbackId)){
                    GetStorageInfoOption option =  GetStorageInfoOptionList[callbackId];
                    // complete is one-shot: it runs once and is then cleared.
                    if(type == "complete"){
                        option.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        option.complete = null;
                    }else{
                        // success gets the storage details as GetStorageInfoSuccessCallbackOption.
                        // Whichever of success or fail arrives, both are then cleared, so only one
                        // of them runs.
                        if(type == "success"){
                            option.success?.Invoke(JsonMapper.ToObject<GetStorageInfoSuccessCallbackOption>(res));
                        }else if(type == "fail"){
                            option.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        option.success = null;
                        option.fail	 = null;
                    }
                    // Once all three delegates are null the id is forgotten, and any later message
                    // for it is ignored. Without a complete delegate, this happens right after
                    // success or fail.
                    if(option.complete == null && option.success == null && option.fail == null){
                        GetStorageInfoOptionList.Remove(callbackId);
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as GetStorageInfoCallback, except that success also receives a
        /// GeneralCallbackResult.
        /// </summary>
        public void RemoveStorageCallback(string msg){
            if(!string.IsNullOrEmpty(msg) && RemoveStorageOptionList != null){
                KSJSCallback callback = JsonMapper.ToObject<KSJSCallback>(msg);
                string callbackId = callback.callbackId;
                string type = callback.type;
                string res = callback.res ?? "";
                if(RemoveStorageOptionList.ContainsKey(callbackId)){
                    RemoveStorageOption option =  RemoveStorageOptionList[callbackId];
                    if(type == "complete"){
                        option.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        option.complete = null;
                    }else{
                        if(type == "success"){
                            option.success?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }else if(type == "fail"){
                            option.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        option.success = null;
                        option.fail	 = null;
                    }
                    if(option.complete == null && option.success == null && option.fail == null){
                        RemoveStorageOptionList.Remove(callbackId);
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as GetStorageInfoCallback, with success receiving the parsed KSSystemInfo.
        /// </summary>
        public void GetSystemInfoCallback(string msg){
            if(!string.IsNullOrEmpty(msg) && GetSystemInfoOptionList != null){
                KSJSCallback callback = JsonMapper.ToObject<KSJSCallback>(msg);
                string callbackId = callback.callbackId;
                string type = callback.type;
                string res = callback.res ?? "";
                if(GetSystemInfoOptionList.ContainsKey(callbackId)){
                    GetSystemInfoOption option =  GetSystemInfoOptionList[callbackId];
                    if(type == "complete"){
                        option.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        option.complete = null;
                    }else{
                        if(type == "success"){
                            option.success?.Invoke(JsonMapper.ToObject<KSSystemInfo>(res));
                        }else if(type == "fail"){
                            option.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        option.success = null;
                        option.fail	 = null;
                    }
                    if(option.complete == null && option.success == null && option.fail == null){
                        GetSystemInfoOptionList.Remove(callbackId);
                    }
                }
            }
        }
        /// <summary>
        /// Several one-line methods below only pass the raw message on to the class that tracks the
        /// matching request.
        /// </summary>
        public void ReadFileCallback(string msg) {
            KSFileSystemManager.HandleReadFileCallback(msg);
        }
        public void StatCallback(string msg) {
            KSFileSystemManager.HandleStatCallback(msg);
        }
        /// <summary>
        /// Generic replies are parsed as KSTextResponse by KSCallBackHandler; the Long variant
        /// below uses KSLongCallBackHandler instead.
        /// </summary>
        public void TextResponseCallback(string msg){
            KSCallBackHandler.InvokeResponseCallback<KSTextResponse>(msg);
        }
        public void TextResponseLongCallback(string msg)
        {
            KSLongCallBackHandler.InvokeResponseCallback<KSTextResponse>(msg);
        }
        public string GetUserDataPath() {
            return KSGetUserDataPath();
        }
        /// <summary>
        /// The native side returns JSON, which LitJson maps onto LaunchOptions, including the query
        /// dictionary.
        /// </summary>
        public LaunchOptions GetLaunchOptionSync(){
            return JsonMapper.ToObject<LaunchOptions>(KSGetLaunchOptionSync());
        }
        /// <summary>
        /// Synchronous version of GetSystemInfo: it parses the returned JSON at once instead of
        /// waiting for a callback.
        /// </summary>
        public KSSystemInfo GetSystemInfoSync(){
            return JsonMapper.ToObject<KSSystemInfo>(KS_GetSystemInfoSync());
        }
        /// <summary>
        /// Registers a copy of the delegates under a new id first, then sends the delegate-free
        /// option as JSON. The native reply reaches GetSystemInfoCallback.
        /// </summary>
        public void GetSystemInfo(GetSystemInfoOption option){
            if(GetSystemInfoOptionList == null){
                GetSystemInfoOptionList = new Dictionary<string, GetSystemInfoOption>();
            }
            string callbackId = GetCallbackId(GetSystemInfoOptionList);
            GetSystemInfoOption item = new GetSystemInfoOption
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            GetSystemInfoOptionList.Add(callbackId, item); 

            Action<KSSystemInfo> success  = option.success;
            Action<GeneralCallbackResult> fail  = option.fail;
            Action<GeneralCallbackResult> complete  = option.complete;
            // Delegates are removed so that JsonMapper serializes only data fields. They are
            // restored afterwards so the caller's object is unchanged.
            option.success = null;
            option.fail = null;
            option.complete = null;
            string res  = JsonMapper.ToJson(option);
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KS_GetSystemInfo(res, callbackId);
        }
        /// <summary>
        /// Same request pattern as GetSystemInfo; the reply reaches GetStorageInfoCallback.
        /// </summary>
        public void GetStorageInfo(GetStorageInfoOption option){
            if(GetStorageInfoOptionList == null){
                GetStorageInfoOptionList = new Dictionary<string, GetStorageInfoOption>();
            }
            string callbackId = GetCallbackId(GetStorageInfoOptionList);
            GetStorageInfoOption item = new GetStorageInfoOption
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            GetStorageInfoOptionList.Add(callbackId, item); 

            Action<GetStorageInfoSuccessCallbackOption> success  = option.success;
            Action<GeneralCallbackResult> fail  = option.fail;
            Action<GeneralCallbackResult> complete  = option.complete;
            option.success = null;
            option.fail = null;
            option.complete = null;
            string res  = JsonMapper.ToJson(option);
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KS_GetStorageInfo(res, callbackId);
        }
        /// <summary>
        /// Parses the native JSON into current size, keys and limit, with sizes in KB as the type
        /// declares.
        /// </summary>
        public GetStorageInfoSyncOption GetStorageInfoSync(){
            return JsonMapper.ToObject<GetStorageInfoSyncOption>(KS_GetStorageInfoSync());
        }
        public void SetStorageSync<T>(string key, T data){
            // A plain number or string is JSON text too; LitJson's checking writer refuses one at
            // the top level.
            JsonWriter writer = new JsonWriter { Validate = false };
            // Any value is written as JSON text, e.g. the int 5 becomes 5 and the string abc
            // becomes "abc" with quotes, so what is stored is always JSON.
            JsonMapper.ToJson(data, writer);
            string dataStr = writer.ToString();
            KS_SetStorageSync(key, dataStr);
        }
        /// <summary>
        /// Returns the native string as is; for values written by SetStorageSync it is JSON text
        /// for the caller to parse.
        /// </summary>
        public string GetStorageSync(string key){
            return KS_GetStorageSync(key);
        }
        /// <summary>
        /// Same request pattern as GetSystemInfo; the serialized option still carries key, and the
        /// reply reaches RemoveStorageCallback.
        /// </summary>
        public void RemoveStorage(RemoveStorageOption option){
            if(RemoveStorageOptionList == null){
                RemoveStorageOptionList = new Dictionary<string, RemoveStorageOption>();
            }
            string callbackId = GetCallbackId(RemoveStorageOptionList);
            RemoveStorageOption item = new RemoveStorageOption
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            RemoveStorageOptionList.Add(callbackId, item); 

            Action<GeneralCallbackResult> success  = option.success;
            Action<GeneralCallbackResult> fail  = option.fail;
            Action<GeneralCallbackResult> complete  = option.complete;
            option.success = null;
            option.fail = null;
            option.complete = null;
            string res  = JsonMapper.ToJson(option);
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KS_RemoveStorage(res, callbackId);
        }
        public void RemoveStorageSync(string key){
            KS_RemoveStorageSync(key);
        }
        //SavaData
        public void StorageSetIntSync(string key,int value){
            KSStorageSetIntSync(key,value);
        }
		public int StorageGetIntSync(string key,int defaultValue){
			return KSStorageGetIntSync(key,defaultValue);
		}
		public void StorageSetStringSync(string key,string value){
			KSStorageSetStringSync(key,value);
		}
		public string StorageGetStringSync(string key,string defaultValue){
			return KSStorageGetStringSync(key,defaultValue);
		}
		public void StorageSetFloatSync(string key,float value){
			
			KSStorageSetFloatSync(key,value);
		}
		public float StorageGetFloatSync(string key,float defaultValue){
			return KSStorageGetFloatSync(key,defaultValue);
		}
		public void StorageDeleteAllSync(){
			KSStorageDeleteAllSync();
		}
		public void StorageDeleteKeySync(string key){
			KSStorageDeleteKeySync(key);
		}
		public bool StorageHasKeySync(string key){
			return KSStorageHasKeySync(key);
        }

        //显示隐藏
        private Action<GeneralCallbackResult> OnHideAction;
        /// <summary>
        /// Multicast listeners for the app being hidden or shown. A null value means the native
        /// event is not subscribed.
        /// </summary>
        private Action<OnShowCallbackResult> OnShowAction;

        /// <summary>
        /// Parses the hide event and calls every current listener; empty messages are ignored.
        /// </summary>
        public void _OnHideCallback(string msg) {
            if (!string.IsNullOrEmpty(msg)) {
                GeneralCallbackResult result = JsonMapper.ToObject<GeneralCallbackResult>(msg);
                OnHideAction?.Invoke(result);
            }
        }
        /// <summary>
        /// The native hide event is subscribed only for the first listener.
        /// </summary>
        public void OnHide(Action<GeneralCallbackResult> res) {
            if(OnHideAction == null){
                KS_OnHide();
            }
            OnHideAction += res;
        }
        /// <summary>
        /// A null argument removes all listeners. The native side is unsubscribed once none remain,
        /// even if none were ever added.
        /// </summary>
        public void OffHide(Action<GeneralCallbackResult> res) {
            if(res == null){
                OnHideAction = null;
            }else{
                OnHideAction -= res;
            }
            if(OnHideAction == null){
                KS_OffHide();
            }
        }

        /// <summary>
        /// Parses showFrom, scene and query into OnShowCallbackResult and passes it to all show
        /// listeners.
        /// </summary>
        public void _OnShowCallback(string msg) {
            if (!string.IsNullOrEmpty(msg)) {
                OnShowCallbackResult result = JsonMapper.ToObject<OnShowCallbackResult>(msg);
                OnShowAction?.Invoke(result);
            }
        }
        /// <summary>
        /// The native show event is subscribed only for the first listener.
        /// </summary>
        public void OnShow(Action<OnShowCallbackResult> result) {
            if(OnShowAction == null){
                KS_OnShow();
            }
            OnShowAction += result;
        }
        /// <summary>
        /// Same removal rules as OffHide, applied to the show listeners.
        /// </summary>
        public void OffShow(Action<OnShowCallbackResult> result) {
            if(result == null){
                OnShowAction = null;
            }else{
                OnShowAction -= result;
            }
            if(OnShowAction == null){
                KS_OffShow();
            }
        }

        /// <summary>
        /// The native side picks the instance id; Dictionary.Add throws if that id is already
        /// present.
        /// </summary>
        public KSUDPSocket CreateUDPSocket() {
            string instanceID = KS_CreateUDPSocket();
            KSUDPSocket socket = new KSUDPSocket(instanceID);
            KSUDPSocketDictionary.Add(instanceID, socket);
            return socket;
        }

        /// <summary>
        /// The id in the message is looked up in KSUDPSocket's static close-listener table; unknown
        /// ids are ignored.
        /// </summary>
        public void _UDPSocketOnCloseCallback(string msg) {
            if (string.IsNullOrEmpty(msg)) {
                return;
            }
            KSJSCallback jsCallback = JsonUtility.FromJson<KSJSCallback>(msg);
            string callbackId = jsCallback.callbackId;
            string res = jsCallback.res;
            if (!KSUDPSocket.OnCloseActionList.ContainsKey(callbackId)) {
                return;
            }
            GeneralCallbackResult result = JsonMapper.ToObject<GeneralCallbackResult>(res);
            var action = KSUDPSocket.OnCloseActionList[callbackId];
            action?.Invoke(result);
        }

        /// <summary>
        /// Same lookup as the close callback, using the error-listener table.
        /// </summary>
        public void _UDPSocketOnErrorCallback(string msg) {
            if (string.IsNullOrEmpty(msg)) {
                return;
            }
            KSJSCallback jsCallback = JsonUtility.FromJson<KSJSCallback>(msg);
            string callbackId = jsCallback.callbackId;
            string res = jsCallback.res;
            if (!KSUDPSocket.OnErrorActionList.ContainsKey(callbackId)) {
                return;
            }
            GeneralCallbackResult result = JsonMapper.ToObject<GeneralCallbackResult>(res);
            var action = KSUDPSocket.OnErrorActionList[callbackId];
            action?.Invoke(result);
        }

        /// <summary>
        /// Same lookup as the close callback, using the listening-listener table.
        /// </summary>
        public void _UDPSocketOnListeningCallback(string msg) {
            if (string.IsNullOrEmpty(msg)) {
                return;
            }
            KSJSCallback jsCallback = JsonUtility.FromJson<KSJSCallback>(msg);
            string callbackId = jsCallback.callbackId;
            string res = jsCallback.res;
            if (!KSUDPSocket.OnListeningActionList.ContainsKey(callbackId)) {
                return;
            }
            GeneralCallbackResult result = JsonMapper.ToObject<GeneralCallbackResult>(res);
            var action = KSUDPSocket.OnListeningActionList[callbackId];
            action?.Invoke(result);
        }
        /// <summary>
        /// Called straight from native code. The payload is copied into a managed byte array, and
        /// the address info is decoded only when its pointer is non-zero, so localInfo or
        /// remoteInfo can be null.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(UDPSocketOnMessageCallback))]
        public static void _UDPSocketOnMessageCallback(string instanceID, IntPtr messagePtr, int messageSize, IntPtr localInfoPtr, IntPtr remoteInfoPtr) {
            byte[] message = new byte[messageSize];
            Marshal.Copy(messagePtr, message, 0, messageSize);
            LocalInfo localInfo = null;
            RemoteInfo remoteInfo = null;
            if (localInfoPtr != IntPtr.Zero) {
                localInfo = DeserializeLocalInfo(localInfoPtr);
            }
            if (remoteInfoPtr != IntPtr.Zero) {
                remoteInfo = DeserializeRemoteInfo(remoteInfoPtr);
            }
            UDPSocketOnMessageListenerResult result = new UDPSocketOnMessageListenerResult
            {
                message = message,
                localInfo = localInfo,
                remoteInfo = remoteInfo
            };


            // Listeners are found by the socket's instance id, not by a callback id.
            Action<UDPSocketOnMessageListenerResult> action = KSUDPSocket.OnMessageActionList[instanceID];

            if (action == null) {
                return;
            }
            action(result);
        }

        /// <summary>
        /// Reads a packed block laid out as a 32-bit length, then the address bytes, another length
        /// and the family bytes, then a 32-bit port. For example, with an address length of 7 the
        /// family length sits at offset 11, and with a family length of 4 the port sits at offset
        /// 19.
        /// </summary>
        public static LocalInfo DeserializeLocalInfo(IntPtr ptr) {
            int addressLength = Marshal.ReadInt32(ptr);
            string address = Marshal.PtrToStringAnsi(ptr + 4, addressLength);

            ptr = ptr + 4 + addressLength;
            int familyLength = Marshal.ReadInt32(ptr);
            string family = Marshal.PtrToStringAnsi(ptr + 4, familyLength);

            ptr = ptr + 4 + familyLength;
            int port = Marshal.ReadInt32(ptr);

            return new LocalInfo
            {
                address = address,
                family = family,
                port = port
            };
        }

        /// <summary>
        /// Uses the same packed layout as DeserializeLocalInfo, but fills a RemoteInfo.
        /// </summary>
        public static RemoteInfo DeserializeRemoteInfo(IntPtr ptr) {
            int addressLength = Marshal.ReadInt32(ptr);
            string address = Marshal.PtrToStringAnsi(ptr + 4, addressLength);

            ptr = ptr + 4 + addressLength;
            int familyLength = Marshal.ReadInt32(ptr);
            string family = Marshal.PtrToStringAnsi(ptr + 4, familyLength);

            ptr = ptr + 4 + familyLength;
            int port = Marshal.ReadInt32(ptr);

            return new RemoteInfo
            {
                address = address,
                family = family,
                port = port
            };
        }

        /// <summary>
        /// RakNet connect and ping results carry integer ids and are passed on to
        /// RakNetHandlerManger.instance unchanged.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(RakNetOnConnectCallback))]
        public static void _RakNetOnConnectCallback(int instanceID, int callbackId, int result)
        {
            RakNetHandlerManger.instance.ConnectCallback(instanceID, callbackId, result);
        }

        [AOT.MonoPInvokeCallback(typeof(RakNetOnLastPingCallback))]
        public static void _RakNetOnLastPingCallback(int instanceID, int callbackId, int result)
        {
            RakNetHandlerManger.instance.LastPingCallback(instanceID, callbackId, result);
        }

        /// <summary>
        /// The message is copied into a managed array before being handed on, together with its
        /// size.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(RakNetOnMessageCallback))]
        public static void _RakNetOnMessageCallback(int instanceID, IntPtr messagePtr, int messageSize)
        {
            byte[] message = new byte[messageSize];
            Marshal.Copy(messagePtr, message, 0, messageSize);
            RakNetHandlerManger.instance.ReceiveCallback(instanceID, message, messageSize);
        }
        #endregion

        #region KSBase

        /// <summary>
        /// Login, session, setting, user info, room info and authorize replies are handed to
        /// OpenSdk as raw strings.
        /// </summary>
        private void _LoginCallback(string msg)
        {
            OpenSdk.LoginCallback(msg);
        }
        private void _CheckSessionCallback(string msg)
        {
            OpenSdk.CheckSessionCallback(msg);
        }
        private void _GetSettingCallback(string msg)
        {
            OpenSdk.GetSettingCallback(msg);
        }
        private void _OpenSettingCallback(string msg)
        {
            OpenSdk.OpenSettingCallback(msg);
        }
        private void _GetUserInfoCallback(string msg)
        {
            OpenSdk.GetUserInfoCallback(msg);
        }
        private void _GetRoomInfoCallback(string msg)
        {
            OpenSdk.GetRoomInfoCallback(msg);
        }
        private void _AuthorizeCallback(string msg)
        {
            OpenSdk.AuthorizeCallback(msg);
        }
        #endregion

        #region OpenSDK
        /// <summary>
        /// Internal entry points that let other SDK classes start OpenSdk requests through this
        /// handler.
        /// </summary>
        internal void Login(LoginOption option)
        {
            OpenSdk.Login(option);
        }

        internal void CheckSession(CheckSessionOption option)
        {
            OpenSdk.CheckSession(option);
        }

        internal void OpenSetting(OpenSettingOption option)
        {
            OpenSdk.OpenSetting(option);
        }
        internal void GetSetting(GetSettingOption option)
        {
            OpenSdk.GetSetting(option);
        }
        internal void GetUserInfo(GetUserInfoOption option)
        {
            OpenSdk.GetUserInfo(option);
        }

        internal void GetRoomInfo(GetRoomInfoOption option)
        {
            OpenSdk.GetRoomInfo(option);
        }

        internal void Authorize(AuthorizeOption option)
        {
            OpenSdk.Authorize(option);
        }

        #endregion

        #region Keyboard
        /// <summary>
        /// Keyboard calls are forwarded to the KSKeyboardHandler singleton, which holds the pending
        /// calls and listeners.
        /// </summary>
        public void ShowKeyboard(ShowKeyboardOption option) { KSKeyboardHandler.Instance.ShowKeyboard(option); }
        public void HideKeyboard(HideKeyboardOption option) { KSKeyboardHandler.Instance.HideKeyboard(option); }
        public void OnKeyboardConfirm(System.Action<OnKeyboardInputListenerResult> action) { KSKeyboardHandler.Instance.OnKeyboardConfirm(action); }
        public void OnKeyboardComplete(System.Action<OnKeyboardInputListenerResult> action) { KSKeyboardHandler.Instance.OnKeyboardComplete(action); }
        public void OnKeyboardInput(System.Action<OnKeyboardInputListenerResult> action) { KSKeyboardHandler.Instance.OnKeyboardInput(action); }
        public void OffKeyboardInput(System.Action<OnKeyboardInputListenerResult> action) { KSKeyboardHandler.Instance.OffKeyboardInput(action); }
        public void OffKeyboardConfirm(System.Action<OnKeyboardInputListenerResult> action) { KSKeyboardHandler.Instance.OffKeyboardConfirm(action); }
        public void OffKeyboardComplete(System.Action<OnKeyboardInputListenerResult> action) { KSKeyboardHandler.Instance.OffKeyboardComplete(action); }


        /// Called from the jslib KSKeyboardHandler OnComplete
        public void _OnKeyboardCompleteCallback(string msg)
        {
            // Native keyboard messages arrive here and are relayed to the KSKeyboardHandler method
            // of the same name.
            KSKeyboardHandler.Instance._OnKeyboardCompleteCallback(msg);
        }

        /// Called from the jslib KSKeyboardHandler OnConfirm
        public void _OnKeyboardConfirmCallback(string msg)
        {
            KSKeyboardHandler.Instance._OnKeyboardConfirmCallback(msg);
        }

        /// Called from the jslib KSKeyboardHandler OnInput
        public void _OnKeyboardInputCallback(string msg)
        {
            KSKeyboardHandler.Instance._OnKeyboardInputCallback(msg);
        }

        /// Called from the jslib KSKeyboardHandler ShowKeyboard
        public void ShowKeyboardCallback(string msg)
        {
            KSKeyboardHandler.Instance.ShowKeyboardCallback(msg);
        }

        /// Called from the jslib KSKeyboardHandler HideKeyboard
        public void HideKeyboardCallback(string msg)
        {
            KSKeyboardHandler.Instance.HideKeyboardCallback(msg);
        }
        #endregion

        #region KSSDK

        /// <summary>
        /// Only callbackId is read from the message here; the whole raw message goes to the KSLogin
        /// entry with that id, and unknown ids are ignored.
        /// </summary>
        public void OnLoginCallBack(string msg)
        {
            KSBaseResponse response = JsonMapper.ToObject<KSBaseResponse>(msg);
            if (KSLogin.Dict.ContainsKey(response.callbackId))
            {
                KSLogin.Dict[response.callbackId].loginCallBack(msg);
            }
        }

        public void CheckSessionCallback(string msg)
        {
            // Matched against the same KSLogin.Dict as login replies, but delivered to
            // checkSessionBack.
            KSBaseResponse response = JsonMapper.ToObject<KSBaseResponse>(msg);
            if (KSLogin.Dict.ContainsKey(response.callbackId))
            {
                KSLogin.Dict[response.callbackId].checkSessionBack(msg);
            }
        }

        // 视频广告播放失败回调
        public void ADOnVideoErrorCallback(string msg)
        {
            // Ad replies are matched by callbackId in KSAD.Dict and receive the raw message.
            KSBaseResponse response = JsonMapper.ToObject<KSBaseResponse>(msg);
            if (KSAD.Dict.ContainsKey(response.callbackId))
            {
                KSAD.Dict[response.callbackId].ADOnVideoErrorCallback(msg);
            }
        }

        // 用户关闭视频广告完成回调
        public void ADOnVideoCloseCallback(string msg)
        {
            KSBaseResponse response = JsonMapper.ToObject<KSBaseResponse>(msg);
            if (KSAD.Dict.ContainsKey(response.callbackId))
            {
                KSAD.Dict[response.callbackId].ADOnVideoCloseCallback(msg);
            }
        }

        // 米贝支付回调
        public void PayOnCallback(string msg)
        {
            // Pay replies are matched by callbackId in KSPay.Dict and receive the raw message.
            KSBaseResponse response = JsonMapper.ToObject<KSBaseResponse>(msg);
            if (KSPay.Dict.ContainsKey(response.callbackId))
            {
                KSPay.Dict[response.callbackId].payCallBack(msg);
            }
        }

        /// 分享回调
        public void OnShareCallback(string msg)
        {
            // Share replies are matched by callbackId in KSShare.Dict and receive the raw message.
            KSBaseResponse response = JsonMapper.ToObject<KSBaseResponse>(msg);
            if (KSShare.Dict.ContainsKey(response.callbackId))
            {
                KSShare.Dict[response.callbackId].shareCallBack(msg);
            }
        }

        // 周期回访按钮回调
        public void RevisitOptionCallback(string msg)
        {
            // Unlike the methods above, no id is looked up here; the message goes straight to
            // KSRevisit.
            KSRevisit.RevisitCallBack(msg);
        }
        #endregion
    }
}
