/*
 * Bridges login and session checks to the host page. Each static entry point sends its request
 * through an extern call, gets an id back, and stores a KSLogin holding the caller's delegates in
 * the shared Dict under that id. When the host answers, loginCallBack or checkSessionBack on that
 * instance parses the JSON reply and calls one delegate. The two constructors fill different
 * delegate pairs, so a login instance reacts only in loginCallBack and a session instance only in
 * checkSessionBack; in the other method both delegates are null and nothing is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;
using UnityEngine;
using static IXBERO.KSBase;

namespace IXBERO
{
    public class KSLogin :ILoginCallback
    {

        /// <summary>
        /// Logins and session checks share this map, keyed by the id the host returns; Add throws
        /// if that id is already present.
        /// </summary>
        public static Dictionary<string, KSLogin> Dict = new Dictionary<string, KSLogin>();

        //登录成功的回调  KSLoginRes
        public CallbackSuccess<KSLoginRes> succCB;
        //登录失败的回调  
        public CallbackError errCB;

        // 静默检查Session是否有效成功的回调
        public CallbackSuccess loginCB;
        //静默检查session 失败的回调
        public CallbackError notLoginCB;

        [DllImport("__Internal")]
        private static extern string KSLoginToJS();


        [DllImport("__Internal")]
        private static extern string KSCheckSession();

        public KSLogin(CallbackSuccess<KSLoginRes> succCB, CallbackError errCB)
        {
            this.succCB = succCB;
            this.errCB = errCB;
        }
        public static void Login(CallbackSuccess<KSLoginRes> succCB, CallbackError errCB)
        {
            Debug.Log("second Login webgl");
            // Without both delegates the request is never sent and nothing is registered.
            if (succCB != null && errCB != null)
            {
                String id = KSLoginToJS();
                KSLogin login = new KSLogin(succCB, errCB);
                Dict.Add(id, login);
            }
        }

        public void loginCallBack(string msg)
        {
            // When the message does not parse, res is null and the error is reported as
            // UNKNOWN_ERROR with the raw message.
            KSLoginResult res = JsonMapper.ToObject<KSLoginResult>(msg);
            // Success needs a parsed reply whose errCode equals KSErrorCode.CODE_SUCCESS; only its
            // code field is copied into the KSLoginRes handed on.
            if (res != null && res.errCode == KSErrorCode.CODE_SUCCESS)
            {
                if (succCB != null)
                {
                    KSLoginRes response = new KSLoginRes();
                    response.code = res.code;
                    succCB(response);
                }
            }
            else
            {
                if (errCB != null)
                {
                    errCB(res != null ? res.errCode : KSErrorCode.UNKNOWN_ERROR, res != null ? res.errMsg : msg);
                }
            }
        }

        public KSLogin(CallbackSuccess loginCB, CallbackError notLoginCB)
        {
            this.loginCB = loginCB;
            this.notLoginCB = notLoginCB;
        }
        /// <summary>
        /// Unlike Login, the check is sent even when a delegate is null; the missing one is just
        /// skipped when the reply arrives.
        /// </summary>
        public static void CheckSession(CallbackSuccess loginCB, CallbackError notLoginCB)
        {
           String id =  KSCheckSession();
           KSLogin login = new KSLogin(loginCB, notLoginCB);
           Dict.Add(id, login);
        }

        public void checkSessionBack(string msg)
        {
            KSCheckSessionResult res = JsonMapper.ToObject<KSCheckSessionResult>(msg);
            // type must match "success" or "fail" exactly; any other value, or an unparsable
            // reply, calls neither delegate.
            if (res != null && res.type == "success")
            {
                if (loginCB != null)
                {
                    loginCB.Invoke();
                }

            }
            else if(res != null && res.type == "fail")
            {
                if (notLoginCB != null)
                {
                    // The reply carries no code for a failed check, so UNKNOWN_ERROR is reported
                    // with the res text as the message.
                    notLoginCB(KSErrorCode.UNKNOWN_ERROR, res.res);
                }
            }

        }

    }

    /// <summary>
    /// Host replies for a login or session check, routed by KSSDKManagerHandler through KSLogin.Dict.
    /// </summary>
    public interface ILoginCallback
    {
        void loginCallBack(string msg);

        void checkSessionBack(string msg);
    }

    public class KSLoginRes
    {
        public string code;
    }

    public class KSLoginResult : KSBaseResponse
    {
        public string code;
        /// <summary>
        /// Compared with CODE_SUCCESS to decide the outcome; the errMsg read on failure comes from
        /// KSBaseResponse.
        /// </summary>
        public int errCode;
    }

    public class KSCheckSessionResult : KSBaseResponse
    {
        public string type;
        public string res;
    }
}
