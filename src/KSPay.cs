/*
 * Sends a payment order to the host and routes the reply back. Pay serialises KSPayParam to JSON,
 * passes it through an extern call, and stores a KSPay holding the caller's delegates in Dict
 * under the id the host returns. payCallBack parses the reply and calls onSuccess with the whole
 * KSPayResult when type is "success", or onError with UNKNOWN_ERROR and the raw reply when type is
 * "fail".
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;
using UnityEngine;
using static IXBERO.KSBase;

namespace IXBERO
{
    public class KSPay : IPayCallback
    {

        /// <summary>
        /// Keyed by host-issued id; a payment whose id came back null gets no entry here.
        /// </summary>
        public static Dictionary<string, KSPay> Dict = new Dictionary<string, KSPay>();
        
        private string callbackId = null;

        /// ****参数****
        private KSPayParam param;
        private CallbackSuccess<KSPayResult> onSuccess;
        private CallbackError onError;
        [DllImport("__Internal")]
        private static extern string KSPayToJs(string conf);

        public KSPay(KSPayParam param, CallbackSuccess<KSPayResult> onSuccess, CallbackError onError)
        {
            this.param = param;
            this.onSuccess = onSuccess;
            this.onError = onError;
        }

        public static void Pay(KSPayParam param, CallbackSuccess<KSPayResult> onSuccess, CallbackError onError)
        {
            // The order is sent before the instance exists; the returned id is what ties the later
            // reply to it.
            string id = KSPayToJs(JsonMapper.ToJson(param));
            KSPay ksPay = new KSPay(param, onSuccess, onError);
            ksPay.callbackId = id;
            if (id != null)
            {
                Dict.Add(id, ksPay);
            }
        }

        public void payCallBack(string msg)
        {
            KSPayResult res = JsonMapper.ToObject<KSPayResult>(msg);
            if (res != null && res.type == "success")
            {
                if (onSuccess != null)
                {
                    onSuccess.Invoke(res);
                }

            }
            else if (res != null && res.type == "fail")
            {
                if (onError != null)
                {
                    // The raw reply string, not a parsed field, becomes the error message.
                    onError(KSErrorCode.UNKNOWN_ERROR, msg);
                }
            }
        }

    }
    
    /// <summary>
    /// Host reply for a payment, routed by KSSDKManagerHandler through KSPay.Dict.
    /// </summary>
    public interface IPayCallback
    {
        void payCallBack(string msg);
    }

    [Serializable]
    public class KSPayParam
    {
        public int buy_quantity;//申请下单购买数量	
        public string currency_type;//申请下单的币种	
        public string extension;//透传信息。会在回调时透传给客户端	
        public string os;//平台类型，1 安卓 android，2 苹果 ios	
        public string third_party_trade_no;//第三方的唯一交易单号，请保证长度不大于 64 个字符	
        public string zone_id;//游戏区服ID	
        public string sign;//数字签名，防止交易订单参数被篡改（作为申请支付接口的参数）	
        public int product_type;//商品类型， 0 金币、1 道具	
    }

    [Serializable]
    public class KSPayResult
    {
        /// <summary>
        /// Matched exactly against "success" and "fail"; any other value calls neither delegate.
        /// </summary>
        public string type;
        public string orderID;
        public string thirdPartyTradeNo;
    }
}
