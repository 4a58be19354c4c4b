/*
 * Exposes the platform SDK to game code as one static class whose methods keep no state of their
 * own and mostly forward their arguments unchanged to the shared KSSDKManagerHandler.Instance. The
 * delegate-based Login and CheckSession, payment, sharing and the desktop shortcut and common-use
 * calls go instead to the static helpers KSLogin, KSPay, KSShare and KSRevisit. The file system
 * manager and the rewarded video ad are built fresh on each call rather than fetched from the
 * handler. No method here checks whether InitSDK has already run, so any required call order is
 * enforced, if at all, by the callees.
 */
using UnityEngine;
using System;
using static IXBERO.KSBase;

namespace IXBERO
{
    public class KS
    {
        /// <summary>
        /// 初始化KSSDK
        /// </summary>
        /// <returns></returns>
        public static void InitSDK(Action<int> callback)
        {
            // Like every forwarding method in this class, this adds no argument checks: a null
            // callback reaches the handler as is.
            KSSDKManagerHandler.Instance.InitSDK(callback);
        }

        /// <summary>
        /// 返回小游戏本次启动时的参数。
        /// </summary>
        /// <returns></returns>
        public static LaunchOptions GetLaunchOptionSync()
        {
            return KSSDKManagerHandler.Instance.GetLaunchOptionSync();
        }

        /// <summary>
        /// 获取系统信息
        /// </summary>
        /// <returns></returns>
        public static KSSystemInfo GetSystemInfoSync()
        {
            return KSSDKManagerHandler.Instance.GetSystemInfoSync();
        }

        /// <summary>
        /// Callback form of GetSystemInfoSync: the result is delivered through the option object
        /// instead of being returned.
        /// </summary>
        public static void GetSystemInfo(GetSystemInfoOption callback)
        {
            KSSDKManagerHandler.Instance.GetSystemInfo(callback);
        }

        public static void GetStorageInfo(GetStorageInfoOption callback)
        {
            KSSDKManagerHandler.Instance.GetStorageInfo(callback);
        }

        public static GetStorageInfoSyncOption GetStorageInfoSync()
        {
            return KSSDKManagerHandler.Instance.GetStorageInfoSync();
        }

        #region Storage
        /// <summary>
        /// The value keeps its static type T on the way to the handler, so any conversion to a
        /// stored form happens there, while GetStorageSync below always hands back a string
        /// whatever T was.
        /// </summary>
        public static void SetStorageSync<T>(string key, T data)
        {
            KSSDKManagerHandler.Instance.SetStorageSync(key, data);
        }

        public static string GetStorageSync(string key)
        {
            return KSSDKManagerHandler.Instance.GetStorageSync(key);
        }
        
        /// <summary>
        /// Takes an option object, whereas RemoveStorageSync below takes the key directly; both go
        /// to the handler.
        /// </summary>
        public static void RemoveStorage(RemoveStorageOption callback)
        {
            KSSDKManagerHandler.Instance.RemoveStorage(callback);
        }

        public static void RemoveStorageSync(string key)
        {
            KSSDKManagerHandler.Instance.RemoveStorageSync(key);
        }
        
        /// <summary>
        /// 设置 int 类型的数据的值并写入本地
        /// </summary>
        /// <param name="key">数据的key</param>
        /// <param name="value">数据的值</param>
        public static void StorageSetIntSync(string key, int value)
        {
            // The typed Storage methods from here to the end of the region are the ones the global
            // PlayerPrefs class calls, so changing their behaviour changes that class too.
            KSSDKManagerHandler.Instance.StorageSetIntSync(key, value);
        }
        
        /// <summary>
        /// 获取对应 key 的 int 类型的数据的值
        /// </summary>
        /// <param name="key">数据的key</param>
        /// <param name="defaultValue">当key没有匹配的值的时候返回的默认值</param>
        /// <returns></returns>
        public static int StorageGetIntSync(string key ,int defaultValue)
        {
            // For example, with no stored "level" key, StorageGetIntSync("level", 1) gives back 1,
            // the passed default.
            return KSSDKManagerHandler.Instance.StorageGetIntSync(key, defaultValue);
        }

        /// <summary>
        /// 设置 string 类型的数据的值并写入本地
        /// </summary>
        /// <param name="key">数据的key</param>
        /// <param name="value">数据的值</param>
        public static void StorageSetStringSync(string key, string value = "")
        {
            // Because value defaults to an empty string, calling this with only a key forwards an
            // empty string as the value.
            KSSDKManagerHandler.Instance.StorageSetStringSync(key, value);
        }

        /// <summary>
        /// 获取对应 key 的 string 类型的数据的值
        /// </summary>
        /// <param name="key">  数据的key</param>
        /// <param name="defaultValue">当key没有匹配的值的时候返回的默认值</param>
        /// <returns></returns>
        public static string StorageGetStringSync(string key, string defaultValue)
        {
            return KSSDKManagerHandler.Instance.StorageGetStringSync(key, defaultValue);
        }

        /// <summary>
        /// 设置 float 类型的数据的值并写入本地
        /// </summary>
        /// <param name="key">数据的key</param>
        /// <param name="value">数据的值</param>
        public static void StorageSetFloatSync(string key, float value)
        {
            KSSDKManagerHandler.Instance.StorageSetFloatSync(key, value);
        }

        /// <summary>
        /// 获取对应 key 的 float 类型的数据的值
        /// </summary>
        /// <param name="key">  数据的key</param>
        /// <param name="defaultValue">当key没有匹配的值的时候返回的默认值</param>
        /// <returns></returns>
        public static float StorageGetFloatSync(string key, float defaultValue)
        {
            return KSSDKManagerHandler.Instance.StorageGetFloatSync(key, defaultValue);
        }
        
        /// <summary>
        /// 删除本地全部的数据
        /// </summary>
        public static void StorageDeleteAllSync()
        {
            KSSDKManagerHandler.Instance.StorageDeleteAllSync();
        }

        /// <summary>
        /// 根据key删除本地对应的某条数据
        /// </summary>
        /// <param name="key">对应数据的key</param>
        public static void StorageDeleteKeySync(string key)
        {
            KSSDKManagerHandler.Instance.StorageDeleteKeySync(key);
        }

        /// <summary>
        /// 是否存在指定key的本地数据
        /// </summary>
        /// <param name="key">数据key</param>
        /// <returns>是否存在，存在返回true，不存在返回false</returns>
        public static bool StorageHasKeySync(string key)
        {
            return KSSDKManagerHandler.Instance.StorageHasKeySync(key);
        }
        #endregion
        
        public static void OnShow(Action<OnShowCallbackResult> result)
        {
            // Show listeners are registered through the handler, and OffShow takes the same
            // delegate type so a caller can hand the listener back to remove it.
            KSSDKManagerHandler.Instance.OnShow(result);
        }

        public static void OffShow(Action<OnShowCallbackResult> result)
        {
            KSSDKManagerHandler.Instance.OffShow(result);
        }

        public static void OnHide(Action<GeneralCallbackResult> res)
        {
            // Hide listeners receive a GeneralCallbackResult, whereas show listeners receive an
            // OnShowCallbackResult.
            KSSDKManagerHandler.Instance.OnHide(res);
        }

        public static void OffHide(Action<GeneralCallbackResult> res)
        {
            KSSDKManagerHandler.Instance.OffHide(res);
        }
        
        // FileSystemManager
        public static KSFileSystemManager GetFileSystemManager()
        {
            // A new manager object is created on every call rather than cached here.
            return new KSFileSystemManager();
        }

        /// <summary>
        /// Expression-bodied property: the handler is asked for the path on every read, and nothing
        /// is cached in this class.
        /// </summary>
        public static string USER_DATA_PATH => KSSDKManagerHandler.Instance.GetUserDataPath();
        
        // UDP Socket
        public static KSUDPSocket CreateUDPSocket()
        {
            // Unlike the file system manager, the socket object is produced by the handler, not
            // constructed here.
            return KSSDKManagerHandler.Instance.CreateUDPSocket();
        }

        /// <summary>
        /// Login and CheckSession each have two overloads: the option-object forms go to the
        /// handler, while the delegate forms further down go to KSLogin.
        /// </summary>
        public static void Login(LoginOption option)
        {
            KSSDKManagerHandler.Instance.Login(option);
        }
        
        public static void CheckSession(CheckSessionOption option)
        {
            KSSDKManagerHandler.Instance.CheckSession(option);
        }
        
        public static void OpenSetting(OpenSettingOption option)
        {
            KSSDKManagerHandler.Instance.OpenSetting(option);
        }

        public static void GetSetting(GetSettingOption option)
        {
            KSSDKManagerHandler.Instance.GetSetting(option);
        }
        
        public static void GetUserInfo(GetUserInfoOption option)
        {
            KSSDKManagerHandler.Instance.GetUserInfo(option);
        }

        public static void GetRoomInfo(GetRoomInfoOption option)
        {
            KSSDKManagerHandler.Instance.GetRoomInfo(option);
        }

        public static void Authorize(AuthorizeOption option)
        {
            KSSDKManagerHandler.Instance.Authorize(option);
        }
        
        
        public static void ShowKeyboard(ShowKeyboardOption option)
        {
            KSSDKManagerHandler.Instance.ShowKeyboard(option);
        }

        public static void HideKeyboard(HideKeyboardOption option)
        {
            KSSDKManagerHandler.Instance.HideKeyboard(option);
        }

        /// <summary>
        /// Confirm, complete and input each have an On and an Off method, all six sharing the
        /// OnKeyboardInputListenerResult payload type and all forwarded to the handler.
        /// </summary>
        public static void OnKeyboardConfirm(Action<OnKeyboardInputListenerResult> action)
        {
            KSSDKManagerHandler.Instance.OnKeyboardConfirm(action);
        }

        public static void OnKeyboardComplete(Action<OnKeyboardInputListenerResult> action)
        {
            KSSDKManagerHandler.Instance.OnKeyboardComplete(action);
        }

        public static void OnKeyboardInput(Action<OnKeyboardInputListenerResult> action)
        {
            KSSDKManagerHandler.Instance.OnKeyboardInput(action);
        }
        
        public static void OffKeyboardInput(Action<OnKeyboardInputListenerResult> action)
        {
            KSSDKManagerHandler.Instance.OffKeyboardInput(action);
        }

        public static void OffKeyboardConfirm(Action<OnKeyboardInputListenerResult> action)
        {
            KSSDKManagerHandler.Instance.OffKeyboardConfirm(action);
        }

        public static void OffKeyboardComplete(Action<OnKeyboardInputListenerResult> action)
        {
            KSSDKManagerHandler.Instance.OffKeyboardComplete(action);
        }

        /// <summary>
        /// 登录授权系统
        ///
        /// 调用后会拉起授权系统进行授权，授权页面包含用户协议和隐私政策
        /// </summary>
        /// <param name="succCB">登录成功</param>
        /// <param name="errCB">登录失败</param>
        public static void Login(CallbackSuccess<KSLoginRes> succCB, CallbackError errCB)
        {
            // Goes to KSLogin with separate success and error delegates instead of through the
            // handler used by the option-based Login.
            KSLogin.Login(succCB, errCB);
        }


        /// <summary>
        /// 检查登录态是否过期
        /// </summary>
        /// <param name="loginCB">检查通过（session_key 未过期）</param>
        /// <param name="notLoginCB">检查失败（session_key 已过期）需要重新登录</param>
        public static void CheckSession(CallbackSuccess loginCB, CallbackError notLoginCB)
        {
            KSLogin.CheckSession(loginCB, notLoginCB);
        }

        /// <summary>
        /// 创建激励视频广告示例
        ///
        /// 激励广告实例（RewardVideoAd 实例）在创建时会对初始中的 adUnitId 进行参数有效性校验但不会触发广告的加载，需要主动调用 RewardVideoAd.Load() 方法来触发广告的加载。
        /// </summary>
        /// <param name="adUnitId">广告位ID</param>
        /// <returns>该广告实例</returns>
        public static RewardVideoAd CreateRewardedVideoAd(string adUnitId)
        {
            // Each call builds a separate RewardVideoAd, so two calls with the same adUnitId yield
            // two independent instances.
            return new RewardVideoAd(adUnitId);
        }

        /// <summary>
        /// 拉起小游戏收银台进行支付
        /// </summary>
        /// <param name="param">参数</param>
        /// <param name="onSuccess">支付成功回调</param>
        /// <param name="onError">支付失败回调</param>
        public static void RequestPayment(KSPayParam param, CallbackSuccess<KSPayResult> onSuccess,
            CallbackError onError)
        {
            // The public name is RequestPayment, but the work is done by KSPay.Pay with the same
            // three arguments in the same order.
            KSPay.Pay(param, onSuccess, onError);
        }

        /// <summary>
        /// 分享
        /// </summary>
        /// <param name="param"></param>
        /// <param name="successCB"></param>
        /// <param name="errorCB"></param>
        public static void Share(ShareParam param, CallbackSuccess successCB, CallbackError errorCB)
        {
            // Forwards to KSShare; the success delegate here carries no result value, unlike the
            // payment one.
            KSShare.Share(param, successCB, errorCB);
        }

        /// <summary>
        /// 桌面添加常用标志
        /// </summary>
        /// <param name="callback"></param>
        public static void AddCommonUse(KSRevisitOption callback)
        {
            // All four revisit methods take KSRevisitOption as their callback carrier, so the
            // option type alone does not tell an add call from a check call.
            KSRevisit.AddCommonUse(callback);
        }

        /// <summary>
        /// 获取桌面是否已添加常用标志
        /// </summary>
        public static void CheckCommonUse(KSRevisitOption callback)
        {
            KSRevisit.CheckCommonUse(callback);
        }

        /// <summary>
        /// 桌面添加快捷方式
        /// </summary>
        public static void AddShortcut(KSRevisitOption callback)
        {
            KSRevisit.AddShortcut(callback);
        }

        /// <summary>
        /// 检查桌面是否已添加快捷方式
        /// </summary>
        public static void CheckShortcut(KSRevisitOption callback)
        {
            KSRevisit.CheckShortcut(callback);
        }

    }
}
