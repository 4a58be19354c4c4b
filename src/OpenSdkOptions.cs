/*
 * Defines the option objects OpenSdk stores under an int key and the result objects it parses from
 * a reply's res string. Each option carries success, fail and complete delegates: OpenSdk calls
 * success or fail for an outcome message and complete for a separate completion message, and drops
 * the option once all three are spent. Some options also carry request fields, which OpenSdk
 * copies one by one into an anonymous object for the JSON config, so a field added here is not
 * sent unless OpenSdk copies it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//
// API 参数及返回结果
//
namespace IXBERO
{
    #region  Login
    /// <summary>
    /// Only timeout is sent, as {"timeout":...}; being nullable, an unset timeout goes out as null.
    /// </summary>
    public class LoginOption
    {
        /// 接口调用成功的回调函数
        public Action<LoginSuccessCallbackResult> success;

        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;

        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
        /// 超时时间，单位 ms
        public int? timeout;
    }
    
    /// <summary>
    /// Parsed from res on a success message; errMsg is filled only when the host includes it.
    /// </summary>
    public class LoginSuccessCallbackResult
    {
        /// 用户登录凭证（有效期 5 分钟）。开发者需要在开发者服务器后台调用登录凭证校验，换取 session_key 和 openId 等信息
        public string code;
        public string errMsg;
    }
    #endregion

    #region CheckSession
    /// <summary>
    /// CheckSession sends an empty {} config, so this option holds only delegates.
    /// </summary>
    public class CheckSessionOption
    {
        /// 接口调用成功的回调函数
        public Action<GeneralCallbackResult> success;

        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;
        
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
    }
    #endregion

    #region OpenSetting

    /// <summary>
    /// Only withSubscriptions is sent, as {"withSubscriptions":...}; the delegates stay on the
    /// Unity side.
    /// </summary>
    public class OpenSettingOption
    {
        /// 是否把模板消息的订阅状态告知开发者
        public bool withSubscriptions;
        /// 接口调用成功的回调函数
        public Action<OpenSettingSuccessCallbackResult> success;
        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
    }
    
    public class OpenSettingSuccessCallbackResult
    {
        /// <summary>
        /// Keys are whatever names the host's authSetting object uses, each with a bool.
        /// </summary>
        public Dictionary<string, bool> authSetting;
        public string errMsg;
    }

    #endregion

    #region GetSetting
    /// <summary>
    /// GetSetting sends {} as well; its success result is GetSettingSuccessCallbackResult.
    /// </summary>
    public class GetSettingOption
    {
        /// 接口调用成功的回调函数
        public Action<GetSettingSuccessCallbackResult> success;

        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;
        
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
    }
    
    public class GetSettingSuccessCallbackResult
    {
        // 用户授权结果
        public Dictionary<string, bool>  authSetting;
        public string errMsg;
    }
    
    public class SubscriptionsSetting
    {
        // 表示消息订阅总开关
        public  bool mainSwitch;
        // 表示消息订阅开关集合，keys 表示被订阅的消息模板 ID，value 表示订阅状态，值含义： accept 接收消息、reject 拒绝接收消息、filter 被过滤掉的消息模板 ID、ban 模板不可用或已被后台删除。
        public  Dictionary<string, string> itemSettings;
    }
#endregion
    
#region GetUserInfo

    /// <summary>
    /// Only withCredentials is sent; the delegates stay on the Unity side.
    /// </summary>
    public class GetUserInfoOption
    {
        /// 表示是否带上登录态信息
        public bool withCredentials;
        /// 接口调用成功的回调函数
        public Action<GetUserInfoSuccessCallbackResult> success;
        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
    }
    
    /// <summary>
    /// Parsed from res on a success message; fields the host leaves out stay null.
    /// </summary>
    public class GetUserInfoSuccessCallbackResult
    {
        /// 敏感数据对应的云 ID，开通云能力后返回
		public string cloudID;
		/// 包括敏感数据在内的完整用户信息的加密数据，详见 用户数据的签名验证和加解密
		public string encryptedData;
		/// 加密算法的初始向量，详见 用户数据的签名验证和加解密
		public string iv;
		/// 不包括敏感信息的原始数据字符串，用于计算签名
		public string rawData;
		/// 使用 sha1( rawData + sessionkey ) 得到字符串，用于校验用户信息，详见 用户数据的签名验证和加解密
		public string signature;
		/// 用户信息对象，不包含 openId 等敏感信息
		public UserInfo userInfo;
        public string errMsg;
    }
	
	public class UserInfo{
		/// 头像
		public string avatarUrl;
		/// 城市
		public string city;
		/// 国家
		public string country;
		/// 性别 
		public double gender;
		/// 语言
		public string language;
		/// 昵称
		public string nickName;
		/// 省份
		public string province;
	}
#endregion
    
#region RoomInfo

    /// <summary>
    /// GetRoomInfo sends {}, and its success result wraps the room data in roomInfo.
    /// </summary>
    public class GetRoomInfoOption
    {

        /// 接口调用成功的回调函数
        public Action<GetRoomInfoOptionSuccessCallbackResult> success;
        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
    }
    
    public class GetRoomInfoOptionSuccessCallbackResult
    {
        /// <summary>
        /// Stays null if res has no roomInfo object.
        /// </summary>
        public RoomInfo roomInfo;
    }
    
    public class RoomInfo
    {
        ///直播间 id
        public string roomID;
        ///已直播时长（单位 s）
        public int liveDuration;
        ///主播 openID
        public string authorOpenID;
    }
    
#endregion

    #region Authorize

    /// <summary>
    /// Only scope is sent, as {"scope":...}; success, like fail and complete, receives a
    /// GeneralCallbackResult.
    /// </summary>
    public class AuthorizeOption
    {
        public string scope;
        /// 接口调用成功的回调函数
        public Action<GeneralCallbackResult> success;
        /// 接口调用失败的回调函数
        public Action<GeneralCallbackResult> fail;
        /// 接口调用结束的回调函数（调用成功、失败都会执行）
        public Action<GeneralCallbackResult> complete;
    }
    #endregion
}
