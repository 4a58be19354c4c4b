// Stand-in for the host app's storage: one key space kept in storage.json in the data folder, so
// that it lasts between runs. Not the SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LitJson;

namespace HostStandIn
{
    public static partial class KSHost
    {
        private static Dictionary<string, string> storage;

        private static string StorageFile => Path.Combine(DataPath, "storage.json");

        private static void LoadStorage()
        {
            storage = File.Exists(StorageFile)
                ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(StorageFile))
                : new Dictionary<string, string>();
        }

        private static void Store(string key, string value)
        {
            if (value == null)
            {
                storage.Remove(key);
            }
            else
            {
                storage[key] = value;
            }
            SaveStorage();
        }

        private static void SaveStorage()
        {
            File.WriteAllText(StorageFile, JsonMapper.ToJson(storage));
        }

        private static string Stored(IntPtr key)
        {
            string value;
            storage.TryGetValue(S(key), out value);
            return value;
        }

        /// <summary>
        /// Sizes in KB, as the SDK reads them.
        /// </summary>
        private static object StorageInfo()
        {
            int bytes = storage.Sum(item => Encoding.UTF8.GetByteCount(item.Key) + Encoding.UTF8.GetByteCount(item.Value));
            return new { keys = storage.Keys.ToArray(), currentSize = bytes / 1024.0, limitSize = 10240.0 };
        }

        [UnmanagedCallersOnly]
        private static void KSStorageSetIntSync(IntPtr key, int value) => Store(S(key), value.ToString(CultureInfo.InvariantCulture));

        [UnmanagedCallersOnly]
        private static int KSStorageGetIntSync(IntPtr key, int defaultValue)
        {
            int value;
            return int.TryParse(Stored(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        [UnmanagedCallersOnly]
        private static void KSStorageSetFloatSync(IntPtr key, float value) => Store(S(key), value.ToString("R", CultureInfo.InvariantCulture));

        [UnmanagedCallersOnly]
        private static float KSStorageGetFloatSync(IntPtr key, float defaultValue)
        {
            float value;
            return float.TryParse(Stored(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        [UnmanagedCallersOnly]
        private static void KSStorageSetStringSync(IntPtr key, IntPtr value) => Store(S(key), S(value) ?? "");

        [UnmanagedCallersOnly]
        private static IntPtr KSStorageGetStringSync(IntPtr key, IntPtr defaultValue) => R(Stored(key) ?? S(defaultValue));

        [UnmanagedCallersOnly]
        private static int KSStorageHasKeySync(IntPtr key) => Stored(key) != null ? 1 : 0;

        [UnmanagedCallersOnly]
        private static void KSStorageDeleteKeySync(IntPtr key) => Store(S(key), null);

        [UnmanagedCallersOnly]
        private static void KSStorageDeleteAllSync()
        {
            storage.Clear();
            SaveStorage();
        }

        [UnmanagedCallersOnly]
        private static void KS_SetStorageSync(IntPtr key, IntPtr data) => Store(S(key), S(data));

        [UnmanagedCallersOnly]
        private static IntPtr KS_GetStorageSync(IntPtr key) => R(Stored(key) ?? "");

        [UnmanagedCallersOnly]
        private static void KS_RemoveStorageSync(IntPtr key) => Store(S(key), null);

        [UnmanagedCallersOnly]
        private static void KS_RemoveStorage(IntPtr conf, IntPtr id)
        {
            string key = Text(Conf(conf), "key");
            if (!string.IsNullOrEmpty(key))
            {
                Store(key, null);
            }
            Answer("RemoveStorageCallback", S(id), null, string.IsNullOrEmpty(key) ? "removeStorage:fail key is empty" : null);
        }

        [UnmanagedCallersOnly]
        private static IntPtr KS_GetStorageInfoSync() => R(JsonMapper.ToJson(StorageInfo()));

        [UnmanagedCallersOnly]
        private static void KS_GetStorageInfo(IntPtr conf, IntPtr id) => Answer("GetStorageInfoCallback", S(id), StorageInfo());
    }
}
