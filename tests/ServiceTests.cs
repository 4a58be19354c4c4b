using HostStandIn;
using UnityEngine;
using Xunit;

namespace IXBERO.Tests
{
    public class ServiceTests : HostTest
    {
        [Fact]
        public void RewardedVideoAdShowsAndClosesOrFailsWithAnError()
        {
            RewardVideoAd ad = KS.CreateRewardedVideoAd("unit-1");
            ADCloseResult closed = null;
            KSTextResponse shown = null;
            ad.OnClose(r => closed = r);
            // The fail callback fails the test outright, so a failed show surfaces its errMsg as
            // the test message.
            ad.Show(r => shown = r, r => Assert.Fail(r.errMsg));
            Frames();
            Assert.Equal(KSErrorCode.CODE_SUCCESS, shown.errCode);
            Assert.True(closed.isEnded);
            // The close result must report the ad as watched to the end, with a count of 1.
            Assert.Equal(1, closed.count);

            // An empty unit id drives the error path: the Show fail callback and the OnError
            // listener must both run, and the listener must get code 2.
            RewardVideoAd empty = KS.CreateRewardedVideoAd("");
            ADShowResult error = null;
            KSTextResponse failed = null;
            empty.OnError(r => error = r);
            empty.Show(null, r => failed = r);
            Frames();
            Assert.NotNull(failed);
            Assert.Equal(2, error.code);

            // Once destroyed, or with its listeners off, the ad's events reach nobody.
            error = null;
            closed = null;
            // The error listener of empty and the close listener of ad come off before each shows
            // again, so error and closed stay null.
            empty.OffError();
            empty.Show();
            ad.OffClose();
            ad.Show();
            Frames();
            Assert.Null(error);
            Assert.Null(closed);
            ad.OnDestroy();
            empty.OnDestroy();
            // After OnDestroy the ad must no longer be among KSAD.Dict's values.
            Assert.False(KSAD.Dict.ContainsValue(ad));
        }

        [Fact]
        public void PaymentFailsUnpaidWithTheRawReplyAndSucceedsOnlyWhenTheHostPays()
        {
            var param = new KSPayParam { buy_quantity = 1, third_party_trade_no = "trade-1" };
            int code = 0;
            string message = null;
            // The tuple assignment captures both the code and the message. While the host is
            // unpaid, the message is expected to be the raw host reply, which is checked below by
            // its type field.
            KS.RequestPayment(param, r => Assert.Fail("paid"), (c, m) => (code, message) = (c, m));
            Frames();
            Assert.Equal(KSErrorCode.UNKNOWN_ERROR, code);
            Assert.Contains("\"type\":\"fail\"", message);

            KSPayResult paid = null;
            // PaymentSucceeds is static host state, so finally restores it even if the call
            // throws, and other tests stay on the unpaid path.
            KSHost.PaymentSucceeds = true;
            try
            {
                KS.RequestPayment(param, r => paid = r, (c, m) => Assert.Fail(m));
                Frames();
            }
            finally
            {
                KSHost.PaymentSucceeds = false;
            }
            Assert.Equal("trade-1", paid.thirdPartyTradeNo);
            Assert.False(string.IsNullOrEmpty(paid.orderID));
        }

        [Fact]
        public void ShareSucceedsOrFailsForAnEmptyTemplate()
        {
            bool shared = false;
            int code = 0;
            KS.Share(new ShareParam { templateId = "t-1", query = "a=1" }, () => shared = true, (c, m) => Assert.Fail(m));
            // An empty templateId is expected to fail with UNKNOWN_ERROR.
            KS.Share(new ShareParam { templateId = "" }, () => Assert.Fail("shared"), (c, m) => code = c);
            Frames();
            Assert.True(shared);
            Assert.Equal(KSErrorCode.UNKNOWN_ERROR, code);
        }

        [Fact]
        public void DesktopRevisitAddsAndChecksAndLeavesTheOptionAsItWas()
        {
            KSRevisitResult commonUse = null, shortcut = null;
            int completes = 0;
            var option = new KSRevisitOption { success = r => commonUse = r, complete = r => completes++ };
            // The original delegate is kept so the test can check that the SDK calls left
            // option.success as it was.
            System.Action<KSRevisitResult> success = option.success;
            KS.AddCommonUse(option);
            KS.CheckCommonUse(option);
            Assert.Same(success, option.success);
            Assert.NotNull(option.complete);
            KS.AddShortcut(new KSRevisitOption { success = r => shortcut = r });
            KS.CheckShortcut(new KSRevisitOption { success = r => shortcut = r });
            Frames();
            Assert.True(commonUse.isCommonUse);
            Assert.True(shortcut.installed);
            // completes is 2 because the same option went to both AddCommonUse and CheckCommonUse.
            Assert.Equal(2, completes);
        }

        [Fact]
        public void LongCallbackKeepsItsEntryThatTheShortOneDrops()
        {
            int calls = 0;
            // The entry is registered straight in the callback table, and both dispatch paths are
            // then reached by SendMessage on the scene's handler object.
            string id = KSCallBackHandler.Add<KSTextResponse>(r => calls++);
            string reply = "{\"callbackId\":\"" + id + "\",\"errCode\":1}";
            GameObject handler = GameObject.Find("KSSDKManagerHandler");
            handler.SendMessage("TextResponseLongCallback", reply);
            handler.SendMessage("TextResponseLongCallback", reply);
            handler.SendMessage("TextResponseCallback", reply);
            handler.SendMessage("TextResponseCallback", reply);
            // Three calls: the long path runs twice and keeps the entry, the first short reply
            // runs and drops it, and the second short reply finds nothing.
            Assert.Equal(3, calls);
        }
    }
}
