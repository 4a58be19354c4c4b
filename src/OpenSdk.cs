using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;
using UnityEngine;

namespace IXBERO
{
    class OpenSdk 
    {
#if UNITY_WEBGL
        private static int callbackId;

        private static Dictionary<int, LoginOption> ksLoginCallback = new Dictionary<int, LoginOption>();
        private static Dictionary<int, CheckSessionOption> ksCheckSessionCallback = new Dictionary<int, CheckSessionOption>();
        private static Dictionary<int, OpenSettingOption> ksOpenSettingCallback = new Dictionary<int, OpenSettingOption>();
        private static Dictionary<int, GetSettingOption> ksGetSettingCallback = new Dictionary<int, GetSettingOption>();
        private static Dictionary<int, GetUserInfoOption> ksGetUserInfoCallback = new Dictionary<int, GetUserInfoOption>();
        private static Dictionary<int, GetRoomInfoOption> ksGetRoomInfoCallback = new Dictionary<int, GetRoomInfoOption>();
        private static Dictionary<int, AuthorizeOption> ksAuthorizeCallback = new Dictionary<int, AuthorizeOption>();

        [DllImport("__Internal")]
        private static extern string KS_Login(string conf, int callbackId);

        [DllImport("__Internal")]
        private static extern string KS_CheckSession(string conf, int callbackId);

        [DllImport("__Internal")]
        private static extern string KS_OpenSetting(string conf, int callbackId);

        [DllImport("__Internal")]
        private static extern string KS_GetSetting(string conf, int callbackId);

        [DllImport("__Internal")]
        private static extern string KS_GetUserInfo(string conf, int callbackId);

        [DllImport("__Internal")]
        private static extern string KS_GetRoomInfo(string conf, int callbackId);

        [DllImport("__Internal")]
        private static extern string KS_Authorize(string conf, int callbackId);

        #region Login

        /// <summary>
        /// 登录接口
        /// </summary>
        /// <param name="option"></param>
        internal static void Login(LoginOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksLoginCallback.Add(callbackId, option);
            KS_Login(JsonMapper.ToJson(new {option.timeout}), callbackId);
        }

        internal static void LoginCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksLoginCallback.Count > 0)
            {
               

                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksLoginCallback.ContainsKey(callbackId))
                {
                    LoginOption ksCallback = ksLoginCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<LoginSuccessCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksLoginCallback.Remove(callbackId);
                    }
                }
            }
        }
        #endregion

        #region CheckSession

        /// <summary>
        /// 检查 Session 是否有效
        /// </summary>
        /// <param name="option"></param>
        internal static void CheckSession(CheckSessionOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksCheckSessionCallback.Add(callbackId, option);
            KS_CheckSession("{}", callbackId);
        }

        internal static void CheckSessionCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksCheckSessionCallback.Count > 0)
            {
                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksCheckSessionCallback.ContainsKey(callbackId))
                {

                    CheckSessionOption ksCallback = ksCheckSessionCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksCheckSessionCallback.Remove(callbackId);
                    }
                }
            }
        }

        #endregion

        #region OpenSetting

        /// <summary>
        /// 获取用户订阅设置
        /// </summary>
        /// <param name="option"></param>
        internal static void OpenSetting(OpenSettingOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksOpenSettingCallback.Add(callbackId, option);
            KS_OpenSetting(JsonMapper.ToJson(new {option.withSubscriptions}), callbackId);
        }

        internal static void OpenSettingCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksOpenSettingCallback.Count > 0)
            {
                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksOpenSettingCallback.ContainsKey(callbackId))
                {

                    OpenSettingOption ksCallback = ksOpenSettingCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<OpenSettingSuccessCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksOpenSettingCallback.Remove(callbackId);
                    }
                }
            }
        }

        #endregion

        #region GetSetting

        /// <summary>
        /// 获取用户订阅设置
        /// </summary>
        /// <param name="option"></param>
        internal static void GetSetting(GetSettingOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksGetSettingCallback.Add(callbackId, option);
            KS_GetSetting("{}", callbackId);
        }

        internal static void GetSettingCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksGetSettingCallback.Count > 0)
            {
                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksGetSettingCallback.ContainsKey(callbackId))
                {

                    GetSettingOption ksCallback = ksGetSettingCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<GetSettingSuccessCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksGetSettingCallback.Remove(callbackId);
                    }
                }
            }
        }

        #endregion

        #region GetUserInfo

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="option"></param>
        internal static void GetUserInfo(GetUserInfoOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksGetUserInfoCallback.Add(callbackId, option);
            KS_GetUserInfo(JsonMapper.ToJson(new {option.withCredentials}), callbackId);
        }

        internal static void GetUserInfoCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksGetUserInfoCallback.Count > 0)
            {
                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksGetUserInfoCallback.ContainsKey(callbackId))
                {

                    GetUserInfoOption ksCallback = ksGetUserInfoCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<GetUserInfoSuccessCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksGetUserInfoCallback.Remove(callbackId);
                    }
                }
            }
        }

        #endregion

        #region  GetRoomInfo

        /// <summary>
        /// 获取直播房间信息
        /// </summary>
        /// <param name="option"></param>
        internal static void GetRoomInfo(GetRoomInfoOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksGetRoomInfoCallback.Add(callbackId, option);
            KS_GetRoomInfo("{}", callbackId);
        }

        internal static void GetRoomInfoCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksGetRoomInfoCallback.Count > 0)
            {
                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksGetRoomInfoCallback.ContainsKey(callbackId))
                {

                    GetRoomInfoOption ksCallback = ksGetRoomInfoCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<GetRoomInfoOptionSuccessCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksGetRoomInfoCallback.Remove(callbackId);
                    }
                }
            }
        }

        #endregion

        #region Authorize

        /// <summary>
        /// 用户授权申请接口
        /// </summary>
        /// <param name="option"></param>
        internal static void Authorize(AuthorizeOption option)
        {
            var callbackId = OpenSdk.callbackId++;
            ksAuthorizeCallback.Add(callbackId, option);
            KS_Authorize(JsonMapper.ToJson(new {option.scope}), callbackId);
        }

        internal static void AuthorizeCallback(string value)
        {
            if (!string.IsNullOrEmpty(value) && ksAuthorizeCallback.Count > 0)
            {
                JSCallback callback = JsonUtility.FromJson<JSCallback>(value);
                var callbackId = callback.callbackId;
                var type = callback.type;
                var res = callback.res;

                if (ksAuthorizeCallback.ContainsKey(callbackId))
                {

                    AuthorizeOption ksCallback = ksAuthorizeCallback[callbackId];
                    if (type == "complete")
                    {
                        ksCallback.complete?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));

                        ksCallback.complete = null;
                    }
                    else
                    {
                        if (type == "success")
                        {
                            ksCallback.success?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }
                        else if (type == "fail")
                        {
                            ksCallback.fail?.Invoke(JsonMapper.ToObject<GeneralCallbackResult>(res));
                        }

                        ksCallback.success = null;
                        ksCallback.fail = null;
                    }

                    if (ksCallback.complete == null && ksCallback.success == null && ksCallback.fail == null)
                    {
                        ksAuthorizeCallback.Remove(callbackId);
                    }
                }
            }
        }

#endregion

#endif
    }
}
