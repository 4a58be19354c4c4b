/*
 * Declares the shared callback delegates, the serializable result envelope and the numeric error
 * codes used across the SDK wrapper; KS.cs imports this class with using static so these nested
 * names resolve unqualified.
 */
namespace IXBERO
{
    public class KSBase
    {
        /// 错误回调
        public delegate void CallbackError(int errCode, string errMsg);
        /// <summary>
        /// Error variant that also carries a typed result next to the code and message.
        /// </summary>
        public delegate void CallbackError<T>(int errCode, string errMsg, T result);
        public delegate void CallbackSuccess();
        public delegate void CallbackSuccess<T>(T result);

        [System.Serializable]
        public class ResultData
        {
            /// <summary>
            /// 错误状态码
            /// 1：成功
            /// -1：失败
            /// -2：参数错误
            /// </summary>
            public int code;

            public string msg;
        };


        [System.Serializable]
        public class ResultData<JSONOBJ> : ResultData
        {
            public JSONOBJ result;
        };

        /// <summary>
        /// 错误 code 码及对应含义
        /// </summary>
        public class KSErrorCode
        {
            /// <summary>
            /// Success is 1 and the general failures are small negatives, while the other codes
            /// below fall in the -10000 and -20000 ranges.
            /// </summary>
            public static int CODE_SUCCESS = 1;
            public static int CODE_DEFAULT = -1;
            public static int INVALID_PARAMETER = -2;

            ///登录中的处理，处理登录中重复调用登录的情况
            public static int DOING_LOGIN = -20003;

            ///拉起广告失败
            public static int REWARDVIDEO_SHOW_FAIL = -20024;

            ///网络请求失败
            public static int NETWORK_REQUEST_ERROR = -20025;

            /// 支付过程中
            public static int IS_PAYING = -20018;

            ///不支持的命令
            public static int NOT_SUPPORT_COMMAND = -10005;

            /// <summary>
            /// checkSession 失败：SDK 内部缓存了 session_key，并提示需要重新登录
            /// </summary>
            public static int CHECK_SESSION_FAILED_NEED_RELOGIN = -20038;

            //其他
            public static int UNKNOWN_ERROR = -20001;
        }
    }
}
