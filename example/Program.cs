using System;
using HostStandIn;
using IXBERO;

namespace Example
{
    /// <summary>
    /// The SDK's start. This program does the host's part (binds the host stand-in and pumps its
    /// frames) and calls the SDK as a game does at its start.
    /// </summary>
    public static class Program
    {
        private static bool done;

        /// <summary>
        /// Pumps frames until the request in flight has answered, as the engine would.
        /// </summary>
        private static void Wait()
        {
            for (int frame = 0; !done && frame < 100; frame++)
            {
                KSHost.Pump();
            }
            done = false;
        }

        public static void Main()
        {
            KSHost.Bind();

            KS.InitSDK(code =>
            {
                Console.WriteLine("init code: " + code);
                done = true;
            });
            Wait();

            KSSystemInfo info = KS.GetSystemInfoSync();
            Console.WriteLine("system: " + info.system + ", language: " + info.language + ", " + info.brand + " " + info.model
                + ", screen " + info.screenWidth + "x" + info.screenHeight);
            Console.WriteLine("launch scene: " + KS.GetLaunchOptionSync().scene);

            int best = PlayerPrefs.GetInt("best") + 1;
            PlayerPrefs.SetInt("best", best);
            Console.WriteLine("best score: " + best);

            KS.Login(res =>
            {
                Console.WriteLine("login code: " + res.code);
                done = true;
            }, (errCode, errMsg) =>
            {
                Console.WriteLine("login failed: " + errCode + " " + errMsg);
                done = true;
            });
            Wait();

            KS.Authorize(new AuthorizeOption
            {
                scope = "scope.userInfo",
                fail = res => Console.WriteLine("authorize failed: " + res.errMsg),
                complete = res => done = true
            });
            Wait();
            KS.GetUserInfo(new GetUserInfoOption
            {
                success = res => Console.WriteLine("nickname: " + res.userInfo.nickName),
                fail = res => Console.WriteLine("getUserInfo failed: " + res.errMsg),
                complete = res => done = true
            });
            Wait();
        }
    }
}
