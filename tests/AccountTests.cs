using System.Linq;
using HostStandIn;
using LitJson;
using Xunit;
using static IXBERO.KSBase;

namespace IXBERO.Tests
{
    public class AccountTests : HostTest
    {
        [Fact]
        public void LoginAndCheckSessionWithOptions()
        {
            LoginSuccessCallbackResult login = null;
            bool loginCompleted = false, sessionOk = false;
            KS.Login(new LoginOption { success = r => login = r, complete = r => loginCompleted = true });
            Frames();
            KS.CheckSession(new CheckSessionOption { success = r => sessionOk = true });
            Frames();
            Assert.False(string.IsNullOrEmpty(login.code));
            Assert.True(loginCompleted);
            Assert.True(sessionOk);
        }

        [Fact]
        public void AuthorizeGrantsWhatGetSettingAndOpenSettingReport()
        {
            bool granted = false, refused = false;
            GetSettingSuccessCallbackResult setting = null;
            OpenSettingSuccessCallbackResult opened = null;
            // GetSetting and OpenSetting are issued in the same frame as this Authorize, before
            // any reply is delivered, so the granted scope must already be recorded when they are
            // asked.
            KS.Authorize(new AuthorizeOption { scope = "scope.camera", success = r => granted = true });
            // An empty scope must be refused through fail.
            KS.Authorize(new AuthorizeOption { scope = "", fail = r => refused = true });
            KS.GetSetting(new GetSettingOption { success = r => setting = r });
            KS.OpenSetting(new OpenSettingOption { success = r => opened = r });
            Frames();
            Assert.True(granted);
            Assert.True(refused);
            Assert.True(setting.authSetting["scope.camera"]);
            Assert.True(opened.authSetting["scope.camera"]);
        }

        [Fact]
        public void UserInfoOnceAuthorizedAndRoomInfoWhileInALiveRoom()
        {
            GetUserInfoSuccessCallbackResult user = null;
            GeneralCallbackResult notInRoom = null;
            GetRoomInfoOptionSuccessCallbackResult room = null;
            // Authorize is given no callbacks here; it only has to grant the scope before
            // GetUserInfo is asked.
            KS.Authorize(new AuthorizeOption { scope = "scope.userInfo" });
            KS.GetUserInfo(new GetUserInfoOption { success = r => user = r });
            // Leaving first makes the first GetRoomInfo fail whatever room an earlier test left
            // the static host in.
            KSHost.LeaveLiveRoom();
            KS.GetRoomInfo(new GetRoomInfoOption { fail = r => notInRoom = r });
            Frames();
            KSHost.EnterLiveRoom("room-7");
            KS.GetRoomInfo(new GetRoomInfoOption { success = r => room = r });
            Frames();
            // KSHost is static and shared by every test, so the room is left again before
            // asserting, and other tests start outside a live room.
            KSHost.LeaveLiveRoom();

            Assert.Equal(KSHost.Profile["nickName"], user.userInfo.nickName);
            // The raw JSON in rawData must parse to the same nickName as the mapped userInfo.
            Assert.Equal(user.userInfo.nickName, JsonMapper.ToObject<UserInfo>(user.rawData).nickName);
            Assert.NotNull(notInRoom);
            Assert.Equal("room-7", room.roomInfo.roomID);
        }

        [Fact]
        public void LoginAndCheckSessionWithCallbacks()
        {
            KSLoginRes login = null;
            bool sessionOk = false;
            KS.Login(r => login = r, (code, msg) => Assert.Fail(msg));
            Frames();
            KS.CheckSession(() => sessionOk = true, (code, msg) => Assert.Fail(msg));
            Frames();
            Assert.False(string.IsNullOrEmpty(login.code));
            Assert.True(sessionOk);
        }

        [Fact]
        public void LoginSucceedsOnlyOnErrCodeOneAndCheckSessionFailsWithUnknownError()
        {
            KSLoginRes login = null;
            int errCode = 0;
            CallbackSuccess<KSLoginRes> succ = r => login = r;
            KS.Login(succ, (code, msg) => errCode = code);
            // Single throws unless exactly one pending entry holds this delegate, so this also
            // checks that Login registered one request for it.
            string id = KSLogin.Dict.Single(entry => entry.Value.succCB == succ).Key;
            // A reply with errCode DOING_LOGIN must reach the error callback with that code and
            // must not call success.
            KSSDKManagerHandler.Instance.OnLoginCallBack(JsonMapper.ToJson(new { callbackId = id, errCode = KSErrorCode.DOING_LOGIN, code = "c" }));
            Assert.Null(login);
            Assert.Equal(KSErrorCode.DOING_LOGIN, errCode);

            string reason = null;
            CallbackError notLogin = (code, msg) => (errCode, reason) = (code, msg);
            KS.CheckSession(null, notLogin);
            id = KSLogin.Dict.Single(entry => entry.Value.notLoginCB == notLogin).Key;
            // A fail reply whose res is "expired" must reach notLogin as UNKNOWN_ERROR with
            // "expired" as the message.
            KSSDKManagerHandler.Instance.CheckSessionCallback(JsonMapper.ToJson(new { callbackId = id, type = "fail", res = "expired" }));
            Assert.Equal((KSErrorCode.UNKNOWN_ERROR, "expired"), (errCode, reason));
        }

        [Fact]
        public void LoginAndShareWithANullCallbackSendNothing()
        {
            // Unchanged counts show that a null success callback for Login, or a null third
            // argument for Share, registers no pending request.
            int logins = KSLogin.Dict.Count, shares = KSShare.Dict.Count;
            KS.Login(null, (code, msg) => { });
            KS.Share(new ShareParam { templateId = "t" }, () => { }, null);
            Assert.Equal(logins, KSLogin.Dict.Count);
            Assert.Equal(shares, KSShare.Dict.Count);
        }
    }
}
