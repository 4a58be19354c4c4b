/*
 * Sends a share request to the host and reports the outcome. Share serialises ShareParam to JSON,
 * passes it through an extern call and stores a KSShare holding the caller's delegates in Dict
 * under the returned id. shareCallBack removes that entry first, then calls successCB or errorCB
 * depending on the reply's type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;
using static IXBERO.KSBase;

namespace IXBERO
{
    public class KSShare
    {
        
        [DllImport("__Internal")]
        private static extern string KSShareToJS(string shareParam);

        public static Dictionary<string, KSShare> Dict = new Dictionary<string, KSShare>();

        private string callbackId = null;
        
        public CallbackSuccess successCB;

        public CallbackError errorCB;

        public KSShare( CallbackSuccess successCB, CallbackError errorCB)
        {
            this.successCB = successCB;
            this.errorCB = errorCB;
        }

        public static void Share(ShareParam param, CallbackSuccess successCB, CallbackError errorCB)
        {
            // Both delegates are required; without them nothing is sent.
            if (successCB != null && errorCB != null)
            {
                String id = KSShareToJS(JsonMapper.ToJson(param));
                KSShare share = new KSShare(successCB, errorCB);
                share.callbackId = id;
                // The entry is removed when the host replies; Add throws if the same id is still held.
                Dict.Add(id, share);
            }
        }

        public void shareCallBack(string msg)
        {
            // Removed before parsing, so the entry is gone even when the reply is unparsable or
            // its type is unrecognised.
            Dict.Remove(callbackId);
            KSShareResult res = JsonMapper.ToObject<KSShareResult>(msg);
            if (res != null && res.type == "success")
            {
                if (successCB != null)
                {
                    successCB.Invoke();
                }

            }
            else if(res != null && res.type == "fail")
            {
                if (errorCB != null)
                {
                    // The reply carries no error code, so UNKNOWN_ERROR is paired with the res
                    // text.
                    errorCB.Invoke(KSErrorCode.UNKNOWN_ERROR, res.res);
                }
            }

        }
    }

    [Serializable]
    public class ShareParam
    {
        public string templateId;
        public string query;
    }

    public class KSShareResult : KSBaseResponse
    {
        public string type;
        public string res;
    }
}
