/*
 * Wraps a rewarded video ad held by the host page. The RewardVideoAd constructor asks the host to
 * create the ad from a JSON config and stores the instance in the static Dict under the id the
 * host returns. That id goes with every show and destroy request, and the instance's two callback
 * methods parse the host's JSON and pass it to the listener last set by OnError or OnClose.
 * OnDestroy releases the host ad, drops both listeners and removes the Dict entry, so it belongs
 * last.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using LitJson;
using System.Collections.Generic;

namespace IXBERO
{
    public class KSAD
    {
        /// <summary>
        /// Live ads keyed by the host-issued id; an entry is added only when creation returned an
        /// id, and OnDestroy removes it.
        /// </summary>
        public static Dictionary<string, KSAD> Dict = new Dictionary<string, KSAD>();
        protected string mAdUnitId = null;

        /// <summary>
        /// Stays null when creation returned no id; OnDestroy then does nothing.
        /// </summary>
        protected string callbackId = null;

        protected ADShowResultCallBack mErrorCallBack;

        protected ADCloseResultCallBack mCloseCallBack;

        [DllImport("__Internal")]
        protected static extern string KSCreateRewardedVideoAd(string conf);

        [DllImport("__Internal")]
        private static extern string KSShowAD(string id, string succ, string fail);

        /**
         * 销毁广告实例
         */
        [DllImport ("__Internal")]
        private static extern string KSDestroyAD(string id);

        public void Show(Action<KSTextResponse> success = null, Action<KSTextResponse> failed = null)
        {
            // Each delegate is handed to KSCallBackHandler.Add, and the string it returns, not the
            // delegate, crosses to the host together with this ad's id.
            KSShowAD(this.callbackId, KSCallBackHandler.Add(success), KSCallBackHandler.Add(failed));
        }

        /**设置错误监听*/
        public void OnError(ADShowResultCallBack callback)
        {
            // Only one error listener is held, so a later call replaces the earlier one.
            mErrorCallBack = callback;
        }
        
        public void OnClose(ADCloseResultCallBack callBack)
        {
            mCloseCallBack = callBack;
        }

        public void OffError()
        {
            mErrorCallBack = null;
        }

        public void OffClose()
        {
            mCloseCallBack = null;
        }
      
        public void OnDestroy()
        {
            // Guard keeps an ad that never got an id from calling the host or passing a null key
            // to Dict.Remove, which would throw.
            if (this.callbackId != null)
            {
                KSDestroyAD(this.callbackId);

                mErrorCallBack = null;
                mCloseCallBack = null;
                Dict.Remove(this.callbackId);
                mAdUnitId = "";
            }
        }

        public void ADOnVideoErrorCallback(string msg)
        {
            ADShowResult adsRes = JsonMapper.ToObject<ADShowResult>(msg);
            // With no listener set, the parsed result is discarded.
            mErrorCallBack?.Invoke(adsRes);
        }

        public void ADOnVideoCloseCallback(string msg)
        {
            ADCloseResult adsRes = JsonMapper.ToObject<ADCloseResult>(msg);
            mCloseCallBack?.Invoke(adsRes);
        }
    }

    public class RewardVideoAd : KSAD
    {

        public RewardVideoAd(string adUnitId)
        {
            mAdUnitId = adUnitId;
            var conf = new PositionObj()
            {
                adUnitId = mAdUnitId
            };

            // The config goes out as {"adUnitId":...}; a null return leaves the instance out of
            // Dict.
            String id = KSAD.KSCreateRewardedVideoAd(JsonMapper.ToJson(conf));
            if (id != null)
            {
                this.callbackId = id;
                Dict.Add(id, this);
            }
        }
    }

    public delegate void ADShowResultCallBack(ADShowResult result);

    public delegate void ADCloseResultCallBack(ADCloseResult result);

    public class ADShowResult
    {
        public int code;//状态码 0 可以播放 1 关闭按钮可点击，视频可跳过 2 视频加载失败 3 广告正在播放
        public string msg;//文案
    }

    public class ADCloseResult
    {
        public Boolean isEnded;//是否播放结束
        public int count;//当前播放进度
    }
    
    [System.Serializable]
    public class PositionObj
    {
        public string adUnitId;
    }
    
}
