using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using HostStandIn;
using LitJson;
using UnityEngine;
using Xunit;

namespace IXBERO.Tests
{
    public class SystemTests : HostTest
    {
        [Fact]
        public void InitSDKGetsSuccessCode()
        {
            // InitCode was captured once in HostTest's static constructor, so this test only reads
            // it.
            Assert.Equal(KSErrorCode.CODE_SUCCESS, InitCode);
        }

        [Fact]
        public void LaunchOptionsCarrySceneAndQuery()
        {
            // LaunchQuery is host state, so a value set here must come back in the parsed query.
            KSHost.LaunchQuery["room"] = "42";
            LaunchOptions launch = KS.GetLaunchOptionSync();
            Assert.Equal(KSHost.LaunchScene, launch.scene);
            Assert.Equal("42", launch.query["room"]);
        }

        [Fact]
        public void SystemInfoComesSyncAndThroughTheOption()
        {
            // The sync call must report the test machine's OS description as system.
            Assert.Equal(RuntimeInformation.OSDescription, KS.GetSystemInfoSync().system);
            KSSystemInfo info = null;
            GeneralCallbackResult completed = null;
            KS.GetSystemInfo(new GetSystemInfoOption { success = r => info = r, complete = r => completed = r });
            Frames();
            // The option path is checked by the expected screen width and by complete running as
            // well.
            Assert.Equal(1280, info.screenWidth);
            Assert.NotNull(completed);
        }

        [Fact]
        public void ShowAndHideReachTheirListenersWhileSubscribed()
        {
            OnShowCallbackResult shown = null;
            GeneralCallbackResult hidden = null;
            Action<OnShowCallbackResult> onShow = r => shown = r;
            Action<GeneralCallbackResult> onHide = r => hidden = r;
            KS.OnShow(onShow);
            KS.OnHide(onHide);
            // Both host events happen before one round of pumping, so both listeners have fired by
            // the assertions, and shown carries the host's launch scene.
            KSHost.HideApp();
            KSHost.ShowApp();
            Frames();
            Assert.NotNull(hidden);
            Assert.Equal(KSHost.LaunchScene, shown.scene);

            // After Off, a further ShowApp must leave shown null.
            KS.OffShow(onShow);
            KS.OffHide(onHide);
            shown = null;
            KSHost.ShowApp();
            Frames();
            Assert.Null(shown);
        }

        [Fact]
        public void OffShowOffHideAndKeyboardOffClearAllForNullAndOnlyTheGivenOneOtherwise()
        {
            KSSDKManagerHandler handler = KSSDKManagerHandler.Instance;
            // Each call fires the handler's entry point directly with a minimal JSON reply, so no
            // host event is needed.
            AssertOffRules<OnShowCallbackResult>(KS.OnShow, KS.OffShow, () => handler._OnShowCallback("{}"));
            AssertOffRules<GeneralCallbackResult>(KS.OnHide, KS.OffHide, () => handler._OnHideCallback("{}"));
            // Keyboard listeners read a value field, so their reply carries one.
            string value = "{\"value\":\"x\"}";
            AssertOffRules<OnKeyboardInputListenerResult>(KS.OnKeyboardInput, KS.OffKeyboardInput, () => handler._OnKeyboardInputCallback(value));
            AssertOffRules<OnKeyboardInputListenerResult>(KS.OnKeyboardConfirm, KS.OffKeyboardConfirm, () => handler._OnKeyboardConfirmCallback(value));
            AssertOffRules<OnKeyboardInputListenerResult>(KS.OnKeyboardComplete, KS.OffKeyboardComplete, () => handler._OnKeyboardCompleteCallback(value));
        }

        /// <summary>
        /// Replies fail, success, complete, complete to one pending request: fail runs and success
        /// never after it, complete runs once, the entry is kept until both have come and then
        /// dropped, so the host's own replies find nothing.
        /// </summary>
        private static void AssertDispatch(Action<string> deliver, object callbackId, Func<(int, int, int)> counts)
        {
            // callbackId is typed as object so the reply serializes either a string id or an int
            // id.
            Func<string, string> reply = type => JsonMapper.ToJson(new { callbackId, type, res = "{}" });
            deliver(reply("fail"));
            deliver(reply("success"));
            // counts gives (success, fail, complete), so (0, 1, 0) means fail ran and the success
            // that came after it did nothing.
            Assert.Equal((0, 1, 0), counts());
            deliver(reply("complete"));
            deliver(reply("complete"));
            Frames();
            // Neither the second complete nor the host's own replies pumped by Frames may raise
            // complete past 1.
            Assert.Equal((0, 1, 1), counts());
        }

        [Fact]
        public void RequestEntriesKeepUntilCompleteAndSuccessOrFailAndRunOneOfThem()
        {
            KSSDKManagerHandler handler = KSSDKManagerHandler.Instance;
            int success = 0, fail = 0, complete = 0;
            Func<(int, int, int)> counts = () => (success, fail, complete);

            KS.GetSystemInfo(new GetSystemInfoOption { success = r => success++, fail = r => fail++, complete = r => complete++ });
            // Single also asserts that the request just made is the only pending entry.
            var pending = Private<Dictionary<string, GetSystemInfoOption>>(handler, "GetSystemInfoOptionList");
            AssertDispatch(handler.GetSystemInfoCallback, pending.Keys.Single(), counts);

            success = fail = complete = 0;
            KS.CheckShortcut(new KSRevisitOption { success = r => success++, fail = r => fail++, complete = r => complete++ });
            var revisits = Private<Dictionary<string, KSRevisitOption>>(typeof(KSRevisit), "KSRevisitOptionList");
            AssertDispatch(handler.RevisitOptionCallback, revisits.Keys.Single(), counts);

            success = fail = complete = 0;
            KS.HideKeyboard(new HideKeyboardOption { success = r => success++, fail = r => fail++, complete = r => complete++ });
            var hides = Private<Dictionary<string, HideKeyboardOption>>(KSKeyboardHandler.Instance, "hideKeyboardMap");
            AssertDispatch(handler.HideKeyboardCallback, hides.Keys.Single(), counts);

            success = fail = complete = 0;
            KS.GetSetting(new GetSettingOption { success = r => success++, fail = r => fail++, complete = r => complete++ });
            // The id is taken as one less than OpenSdk's static callbackId counter, for example 4
            // when the counter reads 5.
            int openSdkId = Private<int>(typeof(KS).Assembly.GetType("IXBERO.OpenSdk"), "callbackId") - 1;
            // GetSetting replies are delivered by SendMessage with the method name on the scene's
            // handler object, not through a public method.
            AssertDispatch(msg => GameObject.Find("KSSDKManagerHandler").SendMessage("_GetSettingCallback", msg), openSdkId, counts);
        }
    }
}
