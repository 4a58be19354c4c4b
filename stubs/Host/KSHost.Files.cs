// Stand-in for the host app's file system, over real files of this machine. Each request answers to
// the id of its success or of its fail, then to the id of its complete. Not the SDK.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LitJson;

namespace HostStandIn
{
    public static partial class KSHost
    {
        /// <summary>
        /// Runs the file operation and sends its result, with callbackId, errMsg and errCode, to the
        /// handler method.
        /// </summary>
        private static void FileReply(string method, IntPtr success, IntPtr fail, IntPtr complete, Func<object> operation)
        {
            object result = null;
            string id = S(success), errMsg = "ok";
            int errCode = 1;
            try
            {
                result = operation();
            }
            catch (Exception e)
            {
                id = S(fail);
                errMsg = "fail " + e.Message;
                errCode = -1;
            }
            JsonData reply = JsonMapper.ToObject(JsonMapper.ToJson(result ?? new { }));
            reply["callbackId"] = id;
            reply["errMsg"] = errMsg;
            reply["errCode"] = errCode;
            Send(method, reply.ToJson());
            Json(method, new { callbackId = S(complete), errMsg, errCode });
        }

        private static string Existing(string path)
        {
            return File.Exists(path) || Directory.Exists(path) ? path : throw new FileNotFoundException("no such file or directory " + path);
        }

        private static object StatInfo(string path)
        {
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
            return new
            {
                mode = (int)info.UnixFileMode | (info is DirectoryInfo ? 0x4000 : 0x8000),
                size = info is FileInfo file ? (int)file.Length : 0,
                lastAccessedTime = new DateTimeOffset(info.LastAccessTimeUtc).ToUnixTimeMilliseconds(),
                lastModifiedTime = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
            };
        }

        /// <summary>
        /// Text for a text encoding; for binary (encoding "binary" or none) the bytes from position,
        /// length of them, as base64.
        /// </summary>
        [UnmanagedCallersOnly]
        private static void KS_ReadFile(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("ReadFileCallback", success, fail, complete, () =>
        {
            JsonData read = Conf(conf);
            byte[] data = File.ReadAllBytes(Text(read, "filePath"));
            string encoding = Text(read, "encoding");
            if (!string.IsNullOrEmpty(encoding) && encoding != "binary")
            {
                return new { data = Encoding.UTF8.GetString(data), byteLength = data.Length };
            }
            int position = (int)Num(read, "position", 0);
            int length = (int)Num(read, "length", data.Length - position);
            return new { data = Convert.ToBase64String(data, position, length), byteLength = length };
        });

        [UnmanagedCallersOnly]
        private static void KS_WriteFile(IntPtr conf, IntPtr buffer, int length, IntPtr success, IntPtr fail, IntPtr complete)
        {
            byte[] data = new byte[length];
            Marshal.Copy(buffer, data, 0, length);
            FileReply("TextResponseCallback", success, fail, complete, () =>
            {
                File.WriteAllBytes(Text(Conf(conf), "filePath"), data);
                return null;
            });
        }

        [UnmanagedCallersOnly]
        private static void KS_WriteStringFile(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("TextResponseCallback", success, fail, complete, () =>
        {
            JsonData write = Conf(conf);
            File.WriteAllText(Text(write, "filePath"), Text(write, "data"));
            return null;
        });

        [UnmanagedCallersOnly]
        private static void KS_Access(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("TextResponseCallback", success, fail, complete, () =>
        {
            Existing(Text(Conf(conf), "path"));
            return null;
        });

        [UnmanagedCallersOnly]
        private static void KS_CopyFile(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("TextResponseCallback", success, fail, complete, () =>
        {
            JsonData copy = Conf(conf);
            File.Copy(Text(copy, "srcPath"), Text(copy, "destPath"), true);
            return null;
        });

        [UnmanagedCallersOnly]
        private static void KS_Unlink(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("TextResponseCallback", success, fail, complete, () =>
        {
            File.Delete(Existing(Text(Conf(conf), "filePath")));
            return null;
        });

        /// <summary>
        /// Fails when the folder is there already, or when its parent is missing and recursive is
        /// not set.
        /// </summary>
        [UnmanagedCallersOnly]
        private static void KS_Mkdir(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("TextResponseCallback", success, fail, complete, () =>
        {
            JsonData mkdir = Conf(conf);
            string path = Text(mkdir, "dirPath");
            if (File.Exists(path) || Directory.Exists(path))
            {
                throw new IOException("file already exists " + path);
            }
            if (!(bool)Field(mkdir, "recursive"))
            {
                Existing(Path.GetDirectoryName(path));
            }
            Directory.CreateDirectory(path);
            return null;
        });

        /// <summary>
        /// A folder with recursive set gives the stats of it and of everything under it; anything
        /// else gives one_stat.
        /// </summary>
        [UnmanagedCallersOnly]
        private static void KS_Stat(IntPtr conf, IntPtr success, IntPtr fail, IntPtr complete) => FileReply("StatCallback", success, fail, complete, () =>
        {
            JsonData stat = Conf(conf);
            string path = Existing(Text(stat, "path"));
            if (!(bool)Field(stat, "recursive") || !Directory.Exists(path))
            {
                return new { one_stat = StatInfo(path) };
            }
            var stats = Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories).Prepend(path)
                .Select(entry => new { path = entry, stats = StatInfo(entry) });
            return new { stats = stats.ToList() };
        });
    }
}
