/*
 * Connects the platform keyboard, reached through native `__Internal` functions, to C# callbacks.
 * ShowKeyboard and HideKeyboard store a copy of the caller's success, fail and complete delegates
 * under a fresh callback id. They send the option to the native side as JSON without the
 * delegates, together with that id. ShowKeyboardCallback and HideKeyboardCallback later get a JSON
 * message carrying the id and a type, run the matching delegate and drop the entry once nothing is
 * left to call. The On/Off methods keep multicast listeners and tell the native side only when a
 * listener list goes from empty to non-empty or back to empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using LitJson;

namespace IXBERO
{
    public class KSKeyboardHandler
    {
        /// <summary>
        /// Pending ShowKeyboard calls, keyed by the callback id that was sent to the native side;
        /// an entry lives until its complete, success and fail delegates have all been cleared by
        /// ShowKeyboardCallback.
        /// </summary>
        private Dictionary<String, ShowKeyboardOption> showKeyboardMap = new Dictionary<String, ShowKeyboardOption>();
        /// <summary>
        /// Pending HideKeyboard calls, kept with the same lifecycle as showKeyboardMap but handled
        /// by HideKeyboardCallback.
        /// </summary>
        private Dictionary<String, HideKeyboardOption> hideKeyboardMap = new Dictionary<String, HideKeyboardOption>();

        #region Singleton

        /// <summary>
        /// singleton
        /// </summary>
        private static KSKeyboardHandler instance = null;

        /// <summary>
        /// get instance
        /// </summary>
        /// <returns></returns>
        public static KSKeyboardHandler Instance
        {
            get
            {
                // Created on first access with no locking, so every caller shares these maps and
                // listeners from then on.
                if (instance == null)
                {
                    instance = new KSKeyboardHandler();
                }
                return instance;
            }
        }

        #endregion

        #region jslib
        /// <summary>
        /// Each native call takes the option serialized as JSON plus the callback id; the result
        /// later comes back as a message handled by ShowKeyboardCallback or HideKeyboardCallback.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void KS_ShowKeyboard(
            [In] String conf,
            [In] String callbackId
        );

        [DllImport("__Internal")]
        private static extern void KS_HideKeyboard(
            [In] String conf,
            [In] String callbackId
        );

        [DllImport("__Internal")]
        private static extern void KS_OffKeyboardConfirm();

        [DllImport("__Internal")]
        private static extern void KS_OnKeyboardConfirm();

        [DllImport("__Internal")]
        private static extern void KS_OffKeyboardComplete();

        [DllImport("__Internal")]
        private static extern void KS_OnKeyboardComplete();

        [DllImport("__Internal")]
        private static extern void KS_OnKeyboardInput();

        [DllImport("__Internal")]
        private static extern void KS_OffKeyboardInput();
        #endregion

        #region Keyboard
        /// <summary>
        /// 显示键盘
        /// </summary>
        public void ShowKeyboard(ShowKeyboardOption option)
        {
            // The map is initialised at declaration, so this only matters if the field has been
            // set to null.
            if (showKeyboardMap == null)
            {
                showKeyboardMap = new Dictionary<string, ShowKeyboardOption>();
            }

            // The id must be unique within this map, because the reply is matched only by id and
            // Add below throws on a duplicate key.
            string callbackId = KSSDKManagerHandler.GetCallbackId(showKeyboardMap);
            // A separate object keeps the delegates, so the callback handler can null them one by
            // one without touching the caller's option.
            ShowKeyboardOption callbackOption = new ShowKeyboardOption()
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete,
            };
            showKeyboardMap.Add(callbackId, callbackOption);

            // Delegates are nulled before serialization so that only the plain settings
            // (confirmHold, confirmType, defaultValue, maxLength, multiple) reach JsonMapper and
            // the native side.
            var success = option.success;
            var fail = option.fail;
            var complete = option.complete;

            option.success = null;
            option.fail = null;
            option.complete = null;

            var jsonString = JsonMapper.ToJson(option);

            // Put back so the caller's option object is left as it was passed in.
            option.success = success;
            option.fail = fail;
            option.complete = complete;
            // Called only after the map entry exists, so a reply that arrives straight away can
            // still find its callback id.
            KS_ShowKeyboard(jsonString,callbackId);
        }

        /// <summary>
        /// 收起键盘
        /// </summary>
        public void HideKeyboard(HideKeyboardOption option)
        {
            if (hideKeyboardMap == null)
            {
                hideKeyboardMap = new Dictionary<string, HideKeyboardOption>();
            }

            string callbackId = KSSDKManagerHandler.GetCallbackId(hideKeyboardMap);
            HideKeyboardOption callbackOption = new HideKeyboardOption()
            {
                success = option.success,
                fail = option.fail,
                complete = option.complete,
            };
            hideKeyboardMap.Add(callbackId, callbackOption);

            var success = option.success;
            var fail = option.fail;
            var complete = option.complete;

            option.success = null;
            option.fail = null;
            option.complete = null;


            var jsonString = JsonMapper.ToJson(option);

            option.success = success;
            option.fail = fail;
            option.complete = complete;
            KS_HideKeyboard(jsonString,callbackId);
        }

        /// <summary>
        /// Runs when the native side reports on a HideKeyboard call. The message carries
        /// callbackId, type ("complete", "success" or "fail") and res.
        /// </summary>
        public void HideKeyboardCallback(string msg)
        {
            // An empty message has nothing to route, and a null map means nothing is pending.
            if (string.IsNullOrEmpty(msg) || hideKeyboardMap == null)
            {
                return;
            }

            KSJSCallback jsCallback = JsonUtility.FromJson<KSJSCallback>(msg);
            string callbackId = jsCallback.callbackId;
            string type = jsCallback.type;
            string res = jsCallback.res;
            // A missing result is treated as an empty JSON object, so the delegate receives a
            // GeneralCallbackResult with no errMsg rather than nothing.
            if (string.IsNullOrEmpty(res))
            {
                res = "{}";
            }
            // Ids that are unknown or already removed are ignored, so a late or repeated reply
            // does nothing.
            if (hideKeyboardMap.ContainsKey(callbackId))
            {
                HideKeyboardOption option = hideKeyboardMap[callbackId];
                switch (type)
                {
                    // complete is cleared after it runs, so a second "complete" for the same id
                    // calls nothing.
                    case "complete":
                        if (option.complete != null)
                        {
                            option.complete(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        option.complete = null;
                        break;
                    case "success":
                        option.success?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        break;
                    case "fail":
                        option.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        break;
                }

                // A success or a fail settles the call: both are cleared, so only one of them can
                // ever run per id.
                if (type != "complete")
                {
                    option.success = null;
                    option.fail = null;
                }

                // The entry is dropped once all three are null. For example, "success" clears
                // success and fail but keeps complete; a later "complete" clears it, and the entry
                // is removed. If complete was never set, the entry goes after "success".
                if (option.complete == null && option.success == null && option.fail == null)
                {
                    hideKeyboardMap.Remove(callbackId);
                }
            }
        }

        /// <summary>
        /// Same routing and cleanup as HideKeyboardCallback, applied to showKeyboardMap.
        /// </summary>
        public void ShowKeyboardCallback(string msg)
        {
            if (string.IsNullOrEmpty(msg) || showKeyboardMap == null)
            {
                return;
            }

            KSJSCallback jsCallback = JsonUtility.FromJson<KSJSCallback>(msg);
            string callbackId = jsCallback.callbackId;
            string type = jsCallback.type;
            string res = jsCallback.res;
            if (string.IsNullOrEmpty(res))
            {
                res = "{}";
            }
            if (showKeyboardMap.ContainsKey(callbackId))
            {
                ShowKeyboardOption option = showKeyboardMap[callbackId];
                switch (type)
                {
                    case "complete":
                        if (option.complete != null)
                        {
                            option.complete(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        option.complete = null;
                        break;
                    case "success":
                        option.success?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        break;
                    case "fail":
                        option.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        break;
                }

                if (type != "complete")
                {
                    option.success = null;
                    option.fail = null;
                }

                if (option.complete == null && option.success == null && option.fail == null)
                {
                    showKeyboardMap.Remove(callbackId);
                }
            }
        }

        /// <summary>
        /// Multicast listeners for the three keyboard events. A null value means no native
        /// subscription is active for that event.
        /// </summary>
        private Action<OnKeyboardInputListenerResult> mInputListener;
        private Action<OnKeyboardInputListenerResult> mCompleteListener;
        private Action<OnKeyboardInputListenerResult> mConfirmListener;

        /// <summary>
        /// Parses the event payload with LitJson and hands it to every complete listener; with no
        /// listeners the message is dropped.
        /// </summary>
        public void _OnKeyboardCompleteCallback(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            OnKeyboardInputListenerResult obj = JsonMapper.ToObject<OnKeyboardInputListenerResult>(msg);
            mCompleteListener?.Invoke(obj);
        }

        /// <summary>
        /// 监听收起键盘事件
        /// </summary>
        /// <param name="result">监听函数，返回键盘的回车按钮触发的事件</param>
        public void OnKeyboardComplete(Action<OnKeyboardInputListenerResult> result)
        {
            // The native listener is registered only on the first subscription; later ones just
            // join the multicast delegate.
            if (mCompleteListener == null)
            {
                KS_OnKeyboardComplete();
            }
            mCompleteListener += result;
        }

        /// <summary>
        /// 取消监听收起键盘事件
        /// </summary>
        /// <param name="result">监听函数，返回键盘的回车按钮触发的事件</param>
        public void OffKeyboardComplete(Action<OnKeyboardInputListenerResult> result)
        {
            // Passing null removes every listener at once; otherwise only the given delegate is
            // removed.
            if (result == null)
            {
                mCompleteListener = null;
            }
            else
            {
                mCompleteListener -= result;
            }

            // The native listener stays registered while any C# listener remains.
            if (mCompleteListener != null)
            {
                return;
            }

            // Runs even when nothing was subscribed, since an empty list also reaches this point.
            KS_OffKeyboardComplete();
        }

        /// <summary>
        /// Same as _OnKeyboardCompleteCallback, for confirm listeners.
        /// </summary>
        public void _OnKeyboardConfirmCallback(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            OnKeyboardInputListenerResult obj = JsonMapper.ToObject<OnKeyboardInputListenerResult>(msg);
            mConfirmListener?.Invoke(obj);
        }

        /// <summary>
        /// 监听键盘按钮事件
        /// </summary>
        /// <param name="result">监听函数，返回键盘的回车按钮触发的事件</param>
        public void OnKeyboardConfirm(Action<OnKeyboardInputListenerResult> result)
        {
            // Registers natively on the first subscription, like OnKeyboardComplete.
            if (mConfirmListener == null)
            {
                KS_OnKeyboardConfirm();
            }
            mConfirmListener += result;
        }

        /// <summary>
        /// 取消监听键盘按钮事件
        /// </summary>
        /// <param name="result">监听函数，返回键盘的回车按钮触发的事件</param>
        public void OffKeyboardConfirm(Action<OnKeyboardInputListenerResult> result)
        {
            // A null argument clears all confirm listeners; the native side is told only once the
            // list is empty.
            if (result == null)
            {
                mConfirmListener = null;
            }
            else
            {
                mConfirmListener -= result;
            }

            if (mConfirmListener != null)
            {
                return;
            }

            KS_OffKeyboardConfirm();
        }

        /// <summary>
        /// 监听键盘输入事件
        /// </summary>
        /// <param name="result">监听函数，返回键盘回调用户输入结果</param>
        public void OnKeyboardInput(Action<OnKeyboardInputListenerResult> result)
        {
            // Registers natively on the first subscription, like OnKeyboardComplete.
            if (mInputListener == null)
            {
                KS_OnKeyboardInput();
            }
            mInputListener += result;
        }

        /// <summary>
        /// 取消监听键盘输入事件
        /// </summary>
        /// <param name="result">监听函数，返回键盘回调用户输入结果</param>
        public void OffKeyboardInput(Action<OnKeyboardInputListenerResult> result)
        {
            // A null argument clears all input listeners; the native side is told only once the
            // list is empty.
            if (result == null)
            {
                mInputListener = null;
            }
            else
            {
                mInputListener -= result;
            }

            if (mInputListener != null)
            {
                return;
            }

            KS_OffKeyboardInput();
        }

        /// <summary>
        /// Each input event is parsed and given to all current input listeners.
        /// </summary>
        public void _OnKeyboardInputCallback(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            OnKeyboardInputListenerResult obj = JsonMapper.ToObject<OnKeyboardInputListenerResult>(msg);
            mInputListener?.Invoke(obj);
        }
        #endregion
    }
}
