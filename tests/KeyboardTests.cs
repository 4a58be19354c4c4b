using System.Collections.Generic;
using HostStandIn;
using Xunit;

namespace IXBERO.Tests
{
    public class KeyboardTests : HostTest
    {
        [Fact]
        public void KeyboardShowsReportsInputConfirmAndCompleteAndHides()
        {
            var events = new List<string>();
            System.Action<OnKeyboardInputListenerResult> input = r => events.Add("input " + r.value);
            System.Action<OnKeyboardInputListenerResult> confirm = r => events.Add("confirm " + r.value);
            System.Action<OnKeyboardInputListenerResult> complete = r => events.Add("complete " + r.value);
            KS.OnKeyboardInput(input);
            KS.OnKeyboardConfirm(confirm);
            KS.OnKeyboardComplete(complete);
            // Frames are pumped before the host types, so the show reply is delivered first and
            // "shown" heads the expected list.
            KS.ShowKeyboard(new ShowKeyboardOption { defaultValue = "hi", maxLength = 20, success = r => events.Add("shown") });
            Frames();
            KSHost.KeyboardInput("hello");
            KSHost.KeyboardConfirm();
            KS.HideKeyboard(new HideKeyboardOption { success = r => events.Add("hidden") });
            // A second hide while the keyboard is already hidden is expected to run fail and then
            // complete, so it carries no success handler.
            KS.HideKeyboard(new HideKeyboardOption { fail = r => events.Add("not shown"), complete = r => events.Add("done") });
            Frames();
            // The listeners live in shared host state, so they come off before the assertion and
            // later tests cannot add to this list.
            KS.OffKeyboardInput(input);
            KS.OffKeyboardConfirm(confirm);
            KS.OffKeyboardComplete(complete);

            // "complete hello" is expected after the first hide's success, and the failed second
            // hide's two entries come after it.
            Assert.Equal(new[] { "shown", "input hello", "confirm hello", "hidden", "complete hello", "not shown", "done" }, events);
        }
    }
}
