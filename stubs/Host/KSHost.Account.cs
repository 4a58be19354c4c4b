// Stand-in for the host app's account, ad, payment, share, desktop and keyboard services, which
// can't be had here. What a person does in the host is a member that the host program or a test
// calls. The payment service answers unpaid unless a test sets PaymentSucceeds. Not the SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using LitJson;

namespace HostStandIn
{
    public static partial class KSHost
    {
        /// <summary>
        /// Only a test's own call may set this; a program's payments stay unpaid.
        /// </summary>
        public static bool PaymentSucceeds;

        /// <summary>
        /// The player's profile, as GetUserInfo hands it out once scope.userInfo is granted.
        /// </summary>
        public static Dictionary<string, object> Profile = new Dictionary<string, object>
        {
            ["nickName"] = Environment.UserName,
            ["avatarUrl"] = "",
            ["gender"] = 0,
            ["language"] = "",
            ["city"] = "",
            ["province"] = "",
            ["country"] = "",
        };

        private static bool loggedIn;
        private static readonly HashSet<string> granted = new HashSet<string>();
        private static string liveRoomId;
        private static DateTime liveRoomSince;
        private static readonly Dictionary<string, string> ads = new Dictionary<string, string>();
        private static readonly Dictionary<string, int> adPlays = new Dictionary<string, int>();
        private static bool commonUse, shortcut;
        private static bool keyboardOpen;
        private static string keyboardValue = "";

        /// <summary>
        /// The player joins a live room, or leaves it.
        /// </summary>
        public static void EnterLiveRoom(string roomId)
        {
            liveRoomId = roomId;
            liveRoomSince = DateTime.UtcNow;
        }

        public static void LeaveLiveRoom()
        {
            liveRoomId = null;
        }

        /// <summary>
        /// The player types on the open keyboard, so that its text becomes value.
        /// </summary>
        public static void KeyboardInput(string value)
        {
            if (keyboardOpen)
            {
                keyboardValue = value;
                Event("keyboardInput", "_OnKeyboardInputCallback", new { value });
            }
        }

        /// <summary>
        /// The player presses the keyboard's confirm button.
        /// </summary>
        public static void KeyboardConfirm()
        {
            if (keyboardOpen)
            {
                Event("keyboardConfirm", "_OnKeyboardConfirmCallback", new { value = keyboardValue });
            }
        }

        private static string NewLoginCode()
        {
            loggedIn = true;
            return Guid.NewGuid().ToString("N");
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSLoginToJS()
        {
            string id = NewId();
            Json("OnLoginCallBack", new { callbackId = id, errCode = 1, code = NewLoginCode() });
            return R(id);
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSCheckSession()
        {
            string id = NewId();
            Json("CheckSessionCallback", new { callbackId = id, type = loggedIn ? "success" : "fail", res = loggedIn ? "checkSession:ok" : "checkSession:fail not logged in" });
            return R(id);
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_Login(IntPtr conf, int id)
        {
            Answer("_LoginCallback", id, new { code = NewLoginCode(), errMsg = "login:ok" });
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_CheckSession(IntPtr conf, int id)
        {
            Answer("_CheckSessionCallback", id, null, loggedIn ? null : "checkSession:fail not logged in");
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_Authorize(IntPtr conf, int id)
        {
            string scope = Text(Conf(conf), "scope");
            if (!string.IsNullOrEmpty(scope))
            {
                // Every non-empty scope is granted on the spot and stays granted for the run, with
                // no prompt; the host asks the player first, and the player may refuse.
                granted.Add(scope);
            }
            Answer("_AuthorizeCallback", id, null, string.IsNullOrEmpty(scope) ? "authorize:fail scope is empty" : null);
            return IntPtr.Zero;
        }

        private static object AuthSetting()
        {
            return new { authSetting = granted.ToDictionary(scope => scope, scope => true) };
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_GetSetting(IntPtr conf, int id)
        {
            Answer("_GetSettingCallback", id, AuthSetting());
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_OpenSetting(IntPtr conf, int id)
        {
            Answer("_OpenSettingCallback", id, AuthSetting());
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_GetUserInfo(IntPtr conf, int id)
        {
            bool allowed = granted.Contains("scope.userInfo");
            Answer("_GetUserInfoCallback", id, new { userInfo = Profile, rawData = JsonMapper.ToJson(Profile) },
                allowed ? null : "getUserInfo:fail auth deny");
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_GetRoomInfo(IntPtr conf, int id)
        {
            var roomInfo = new { roomID = liveRoomId, liveDuration = (int)(DateTime.UtcNow - liveRoomSince).TotalSeconds, authorOpenID = "author-" + liveRoomId };
            Answer("_GetRoomInfoCallback", id, new { roomInfo }, liveRoomId != null ? null : "getRoomInfo:fail not in a live room");
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSPayToJs(IntPtr conf)
        {
            string id = NewId();
            if (PaymentSucceeds)
            {
                Json("PayOnCallback", new { callbackId = id, type = "success", orderID = Guid.NewGuid().ToString("N"), thirdPartyTradeNo = Text(Conf(conf), "third_party_trade_no") });
            }
            else
            {
                Json("PayOnCallback", new { callbackId = id, type = "fail", errMsg = "requestPayment:fail unpaid" });
            }
            return R(id);
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSShareToJS(IntPtr param)
        {
            string id = NewId();
            bool ok = !string.IsNullOrEmpty(Text(Conf(param), "templateId"));
            Json("OnShareCallback", new { callbackId = id, type = ok ? "success" : "fail", res = ok ? "share:ok" : "share:fail templateId is empty" });
            return R(id);
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSCreateRewardedVideoAd(IntPtr conf)
        {
            string id = NewId();
            ads.Add(id, Text(Conf(conf), "adUnitId"));
            return R(id);
        }

        /// <summary>
        /// The player watches the ad to its end; an empty adUnitId or a destroyed ad fails.
        /// </summary>
        [UnmanagedCallersOnly]
        private static IntPtr KSShowAD(IntPtr id, IntPtr succ, IntPtr fail)
        {
            string adId = S(id);
            string adUnitId;
            if (adId != null && ads.TryGetValue(adId, out adUnitId) && !string.IsNullOrEmpty(adUnitId))
            {
                adPlays[adId] = adPlays.GetValueOrDefault(adId) + 1;
                Json("TextResponseCallback", new { callbackId = S(succ), errCode = 1, errMsg = "show:ok" });
                Json("ADOnVideoCloseCallback", new { callbackId = adId, isEnded = true, count = adPlays[adId] });
            }
            else
            {
                Json("TextResponseCallback", new { callbackId = S(fail), errCode = -20024, errMsg = "show:fail no ad" });
                if (adId != null)
                {
                    Json("ADOnVideoErrorCallback", new { callbackId = adId, code = 2, msg = "no ad for this id" });
                }
            }
            return IntPtr.Zero;
        }

        [UnmanagedCallersOnly]
        private static IntPtr KSDestroyAD(IntPtr id)
        {
            ads.Remove(S(id));
            return IntPtr.Zero;
        }

        private static void Revisit(IntPtr id)
        {
            Answer("RevisitOptionCallback", S(id), new { code = 1, isCommonUse = commonUse, installed = shortcut });
        }

        [UnmanagedCallersOnly]
        private static void KSAddCommonUse(IntPtr conf, IntPtr id)
        {
            commonUse = true;
            Revisit(id);
        }

        [UnmanagedCallersOnly]
        private static void KSCheckCommonUse(IntPtr conf, IntPtr id) => Revisit(id);

        [UnmanagedCallersOnly]
        private static void KSAddShortcut(IntPtr conf, IntPtr id)
        {
            shortcut = true;
            Revisit(id);
        }

        [UnmanagedCallersOnly]
        private static void KSCheckShortcut(IntPtr conf, IntPtr id) => Revisit(id);

        [UnmanagedCallersOnly]
        private static void KS_ShowKeyboard(IntPtr conf, IntPtr id)
        {
            keyboardOpen = true;
            keyboardValue = Text(Conf(conf), "defaultValue") ?? "";
            Answer("ShowKeyboardCallback", S(id), null);
        }

        /// <summary>
        /// Closing the keyboard also ends the input, which the complete event reports.
        /// </summary>
        [UnmanagedCallersOnly]
        private static void KS_HideKeyboard(IntPtr conf, IntPtr id)
        {
            Answer("HideKeyboardCallback", S(id), null, keyboardOpen ? null : "hideKeyboard:fail keyboard is not shown");
            if (keyboardOpen)
            {
                keyboardOpen = false;
                Event("keyboardComplete", "_OnKeyboardCompleteCallback", new { value = keyboardValue });
            }
        }

        [UnmanagedCallersOnly]
        private static void KS_OnKeyboardInput() => subscribed.Add("keyboardInput");

        [UnmanagedCallersOnly]
        private static void KS_OffKeyboardInput() => subscribed.Remove("keyboardInput");

        [UnmanagedCallersOnly]
        private static void KS_OnKeyboardConfirm() => subscribed.Add("keyboardConfirm");

        [UnmanagedCallersOnly]
        private static void KS_OffKeyboardConfirm() => subscribed.Remove("keyboardConfirm");

        [UnmanagedCallersOnly]
        private static void KS_OnKeyboardComplete() => subscribed.Add("keyboardComplete");

        [UnmanagedCallersOnly]
        private static void KS_OffKeyboardComplete() => subscribed.Remove("keyboardComplete");
    }
}
