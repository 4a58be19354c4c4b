using System;
using System.Collections.Generic;
using LitJson;

namespace IXBERO
{
    /// <summary>
    /// Actions that wait for a host reply, keyed by the callback id that goes to the host in their
    /// place. A reply runs the action registered under its callbackId, then drops it.
    /// </summary>
    public static class KSCallBackHandler
    {
        private static Dictionary<string, Delegate> Dict = new Dictionary<string, Delegate>();

        /// <summary>
        /// Registers the action, null included, and returns the id to send to the host.
        /// </summary>
        public static string Add<T>(Action<T> action)
        {
            string callbackId = KSSDKManagerHandler.GetCallbackId(Dict);
            Dict.Add(callbackId, action);
            return callbackId;
        }

        public static void InvokeResponseCallback<T>(string msg) where T : KSBaseResponse
        {
            Invoke(JsonMapper.ToObject<T>(msg), true);
        }

        /// <summary>
        /// Runs the action registered under the response's callbackId; a reply for an unknown id is
        /// dropped. With remove false the entry stays for a later reply.
        /// </summary>
        internal static void Invoke<T>(T response, bool remove) where T : KSBaseResponse
        {
            Delegate action;
            if (!Dict.TryGetValue(response.callbackId, out action))
            {
                return;
            }
            if (remove)
            {
                Dict.Remove(response.callbackId);
            }
            (action as Action<T>)?.Invoke(response);
        }
    }

    /// <summary>
    /// Same lookup over the same registrations as KSCallBackHandler, for a callback that the host
    /// fires more than once: the entry is left in place.
    /// </summary>
    public static class KSLongCallBackHandler
    {
        public static void InvokeResponseCallback<T>(string msg) where T : KSBaseResponse
        {
            KSCallBackHandler.Invoke(JsonMapper.ToObject<T>(msg), false);
        }
    }
}
