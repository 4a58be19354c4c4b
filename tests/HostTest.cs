using System;
using System.IO;
using System.Reflection;
using System.Threading;
using HostStandIn;
using Xunit;

// The host's state is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXBERO.Tests
{
    /// <summary>
    /// Binds the host stand-in once over a fresh data folder and starts the SDK as a game does,
    /// then lets each test pump frames.
    /// </summary>
    public abstract class HostTest
    {
        protected static readonly int InitCode;

        static HostTest()
        {
            Environment.SetEnvironmentVariable("KS_HOST_DATA", Path.Combine(Path.GetTempPath(), "ks-host-tests-" + Guid.NewGuid().ToString("N")));
            KSHost.Bind();
            int code = 0;
            KS.InitSDK(c => code = c);
            Frames();
            InitCode = code;
            // The host holds the registered callbacks; a collection must not take them away.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        protected static void Frames(int count = 3)
        {
            for (int i = 0; i < count; i++)
            {
                KSHost.Pump();
            }
        }

        /// <summary>
        /// Pumps frames until done, for datagrams that take a moment to arrive.
        /// </summary>
        protected static void Until(Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                KSHost.Pump();
                Thread.Sleep(5);
            }
        }

        protected static T Private<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return (T)field.GetValue(target is Type ? null : target);
        }

        /// <summary>
        /// Off with a listener removes only that one; Off with null removes them all.
        /// </summary>
        protected static void AssertOffRules<T>(Action<Action<T>> on, Action<Action<T>> off, Action fire)
        {
            int first = 0, second = 0;
            Action<T> a = r => first++;
            Action<T> b = r => second++;
            on(a);
            on(b);
            off(a);
            fire();
            Assert.Equal((0, 1), (first, second));
            off(null);
            fire();
            Assert.Equal((0, 1), (first, second));
        }
    }
}
