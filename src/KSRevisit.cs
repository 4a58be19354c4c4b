/*
 * Sends four host requests, AddCommonUse, CheckCommonUse, AddShortcut and CheckShortcut, and
 * delivers each reply to the caller's delegates. Every entry point takes a fresh key from
 * KSSDKManagerHandler.GetCallbackId for the shared static map, stores a copy that holds only the
 * delegates under that key, serialises the caller's option with its delegates cleared, puts them
 * back, and calls its extern with the JSON and the key. RevisitCallBack reads a host message
 * naming that key and a type, calls the matching delegate, and drops the entry once no delegate is
 * left. The four entry points differ only in the extern they call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;

namespace IXBERO
{
    public class KSRevisit
    {
        
        [DllImport("__Internal")]
        private static extern void KSAddCommonUse(string conf, string callbackId);
        [DllImport("__Internal")]
        private static extern void KSCheckCommonUse(string conf, string callbackId);
        [DllImport("__Internal")]
        private static extern void KSAddShortcut(string conf, string callbackId);
        [DllImport("__Internal")]
        private static extern void KSCheckShortcut(string conf, string callbackId);

        /// <summary>
        /// Pending requests keyed by the string GetCallbackId returns; it is created by whichever
        /// entry point runs first, and RevisitCallBack ignores every message while it is still
        /// null.
        /// </summary>
        private static Dictionary<string, KSRevisitOption> KSRevisitOptionList;

        /**
        * 添加到常用
        */
        public static void AddCommonUse(KSRevisitOption option)
        {
            // Each entry point repeats this lazy creation, since any of them may be the first
            // call.
            if (KSRevisitOptionList == null)
            {
                KSRevisitOptionList = new Dictionary<string, KSRevisitOption>();
            }
            //获取唯一key
            string callbackId = KSSDKManagerHandler.GetCallbackId(KSRevisitOptionList);
            // The stored copy holds only the delegates, so later changes to the caller's option
            // object do not change which callbacks fire.
            KSRevisitOption ksOption = new KSRevisitOption()
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            // The map is passed to GetCallbackId when the key is picked, and Add throws if that
            // key is already present.
            KSRevisitOptionList.Add(callbackId, ksOption);
            var success = option.success;
            var fail = option.fail;
            var complete = option.complete;
            // Delegates are cleared before serialising so only data fields reach the JSON config.
            option.success = null;
            option.fail = null;
            option.complete = null;
            string conf = JsonMapper.ToJson(option);
            // Putting the delegates back leaves the caller's option object as it was passed in.
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            // The key travels with the request so the host's reply can name it in callbackId.
            KSAddCommonUse(conf, callbackId);
        }

        /// <summary>
        /// Same steps as AddCommonUse, ending in the check-common-use request.
        /// </summary>
        public static void CheckCommonUse(KSRevisitOption option)
        {
            if (KSRevisitOptionList == null)
            {
                KSRevisitOptionList = new Dictionary<string, KSRevisitOption>();
            }
            //获取唯一key
            string callbackId = KSSDKManagerHandler.GetCallbackId(KSRevisitOptionList);
            KSRevisitOption ksOption = new KSRevisitOption()
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            KSRevisitOptionList.Add(callbackId, ksOption);
            var success = option.success;
            var fail = option.fail;
            var complete = option.complete;
            option.success = null;
            option.fail = null;
            option.complete = null;
            string conf = JsonMapper.ToJson(option);
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KSCheckCommonUse(conf, callbackId);
        }

        /// <summary>
        /// 添加到侧边栏
        /// </summary>
        /// <param name="option"></param>
        public static void AddShortcut(KSRevisitOption option)
        {
            // Same steps as AddCommonUse, ending in the add-shortcut request.
            if (KSRevisitOptionList == null)
            {
                KSRevisitOptionList = new Dictionary<string, KSRevisitOption>();
            }
            //获取唯一key
            string callbackId = KSSDKManagerHandler.GetCallbackId(KSRevisitOptionList);
            KSRevisitOption ksOption = new KSRevisitOption()
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            KSRevisitOptionList.Add(callbackId, ksOption);
            var success = option.success;
            var fail = option.fail;
            var complete = option.complete;
            option.success = null;
            option.fail = null;
            option.complete = null;
            string conf = JsonMapper.ToJson(option);
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KSAddShortcut(conf, callbackId);
        }

        /// <summary>
        /// 检查是否添加到侧边栏
        /// </summary>
        /// <param name="option"></param>
        public static void CheckShortcut(KSRevisitOption option)
        {
            // Same steps as AddCommonUse, ending in the check-shortcut request.
            if (KSRevisitOptionList == null)
            {
                KSRevisitOptionList = new Dictionary<string, KSRevisitOption>();
            }
            //获取唯一key
            string callbackId = KSSDKManagerHandler.GetCallbackId(KSRevisitOptionList);
            KSRevisitOption ksOption = new KSRevisitOption()
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete
            };
            KSRevisitOptionList.Add(callbackId, ksOption);
            var success = option.success;
            var fail = option.fail;
            var complete = option.complete;
            option.success = null;
            option.fail = null;
            option.complete = null;
            string conf = JsonMapper.ToJson(option);
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KSCheckShortcut(conf, callbackId);
        }

        /// <summary>
        /// msg is JSON with callbackId, type and res, where res is itself a JSON string that is
        /// parsed again into the result type the delegate takes.
        /// </summary>
        public static void RevisitCallBack(string msg)
        {
            if (!string.IsNullOrEmpty(msg) && KSRevisitOptionList != null)
            {
                KSJSCallback callback = JsonMapper.ToObject<KSJSCallback>(msg);
                string callbackId = callback.callbackId;
                string type = callback.type;
                string res = callback.res;
                // A missing res is replaced by an empty string before the second parse.
                if (res == null)
                {
                    res = "";
                }

                // Messages naming an unknown or already finished key are ignored.
                if (KSRevisitOptionList.ContainsKey(callbackId))
                {

                    KSRevisitOption ksCallback = KSRevisitOptionList[callbackId];
                    // complete and the success/fail pair are spent separately: a "complete"
                    // message clears only complete, while any other type clears both success and
                    // fail. Trace: "success" calls success and clears success and fail; a later
                    // "complete" calls complete, all three are then null and the entry is removed.
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<KSRevisitResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<KSRevisitResult>(res));
                        }
                        // Cleared even when type matched neither branch, so an unrecognised type
                        // still uses up the outcome half.
                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    // The entry stays until both halves are spent; a delegate that was null from
                    // the start counts as spent.
                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        KSRevisitOptionList.Remove(callbackId);
                    }
                }
            }
        }
    }

    [Serializable]
    public class KSRevisitResult : KSBaseResponse
    {
        /// <summary>
        /// One result type serves all four requests.
        /// </summary>
        public int code;
        public string msg;
        public bool installed;
        public bool isCommonUse;
    }

    /// <summary>
    /// Only the three delegates are copied into the pending map; the rest of the object is
    /// serialised as the request config.
    /// </summary>
    public class KSRevisitOption
    {
        /// <summary>
        /// 成功回调
        /// </summary>
        public Action<KSRevisitResult> success;

        /// <summary>
        /// 失败回调
        /// </summary>
        public Action<KSRevisitResult> fail;

        /// <summary>
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        /// </summary>
        public Action<GeneralCallbackResult> complete;
    }
}
