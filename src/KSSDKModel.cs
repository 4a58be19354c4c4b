/*
 * Holds the JSON shape of a host reply (numeric request id, reply type and optional payload
 * string) and the integer codes the wrappers compare against or report.
 */
using System;
using UnityEngine;

namespace IXBERO
{
    /**
     * 消息对象
     * 
     * 
     *  "callbackId": number,
	 *   "type": string,
     *   "res"?: string | null
     */
    public class JSCallback
    {
         /// <summary>
         /// An int so it matches the int keys OpenSdk issues and stores.
         /// </summary>
         public int callbackId;//对应js请求id
         public string type;//回调类型：success、fail、complete
         public string res;//回调参数
    }

    public class KSErrorCode
    {
        /// <summary>
        /// These are static fields rather than constants, so they cannot serve as switch case
        /// labels.
        /// </summary>
        public static int CODE_SUCCESS = 1;
        public static int CODE_DEFAULT = -1;
        public static int INVALID_PARAMETER = -2;
        public static int DOING_LOGIN = -20003;
        public static int REWARDVIDEO_SHOW_FAIL = -20024;
        public static int NETWORK_REQUEST_ERROR = -20025;     //网络请求异常
        public static int IS_PAYING = -20018; // 正在支付
        
        public static int NOT_SUPPORT_COMMAND = -10005; // 支付宝支付不支持的操作
        
        public static int CHECK_SESSION_FAILED_NEED_RELOGIN = -20038; // checkSession失败，需要重新登录
        
        /// <summary>
        /// 对宿主的请求出现异常，未返回具体错误码
        /// </summary>
        public static int UNKNOWN_ERROR = -20001;
    }
}
