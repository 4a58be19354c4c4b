using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;

namespace IXBERO
{
    /// <summary>
    /// File system calls. Each request sends its option's plain fields with the ids that
    /// KSCallBackHandler gives its success, fail and complete, so a manager built per call still
    /// gets its replies. The host answers to the id of success or of fail, then to that of complete.
    /// </summary>
    public class KSFileSystemManager
    {
        /// <summary>
        /// The encoding of each pending read, keyed by the id of its success, so that a reply knows
        /// whether data holds text or base64.
        /// </summary>
        private static Dictionary<string, string> readEncodings = new Dictionary<string, string>();

        [DllImport("__Internal")]
        private static extern void KS_ReadFile(string conf, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_WriteFile(string conf, byte[] data, int length, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_WriteStringFile(string conf, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_Access(string conf, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_CopyFile(string conf, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_Unlink(string conf, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_Mkdir(string conf, string success, string fail, string complete);
        [DllImport("__Internal")]
        private static extern void KS_Stat(string conf, string success, string fail, string complete);

        /// <summary>
        /// 读取本地文件内容
        /// </summary>
        public void ReadFile(ReadFileParam param)
        {
            string success, fail, complete;
            string conf = ToConf(param, out success, out fail, out complete);
            readEncodings.Add(success, param.encoding);
            KS_ReadFile(conf, success, fail, complete);
        }

        /// <summary>
        /// 写二进制文件. The bytes go as a buffer and its length, not inside the JSON.
        /// </summary>
        public void WriteFile(WriteFileParam param)
        {
            string success, fail, complete;
            byte[] data = param.data;
            param.data = null;
            string conf = ToConf(param, out success, out fail, out complete);
            param.data = data;
            KS_WriteFile(conf, data, data.Length, success, fail, complete);
        }

        /// <summary>
        /// 写文本文件
        /// </summary>
        public void WriteFile(WriteFileStringParam param)
        {
            string success, fail, complete;
            string conf = ToConf(param, out success, out fail, out complete);
            KS_WriteStringFile(conf, success, fail, complete);
        }

        /// <summary>
        /// 判断文件/目录是否存在
        /// </summary>
        public void Access(AccessParam param)
        {
            string success, fail, complete;
            string conf = ToConf(param, out success, out fail, out complete);
            KS_Access(conf, success, fail, complete);
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        public void CopyFile(CopyFileParam param)
        {
            string success, fail, complete;
            string conf = ToConf(param, out success, out fail, out complete);
            KS_CopyFile(conf, success, fail, complete);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public void Unlink(UnlinkParam param)
        {
            string success, fail, complete;
            string conf = ToConf(param, out success, out fail, out complete);
            KS_Unlink(conf, success, fail, complete);
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        public void Mkdir(MkdirParam param)
        {
            string success, fail, complete;
            string conf = ToConf(param, out success, out fail, out complete);
            KS_Mkdir(conf, success, fail, complete);
        }

        /// <summary>
        /// 获取文件 Stats 对象
        /// </summary>
        public void Stat(KSStatOption option)
        {
            string success, fail, complete;
            string conf = ToConf(option, out success, out fail, out complete);
            KS_Stat(conf, success, fail, complete);
        }

        /// <summary>
        /// Registers the three callbacks and returns the option's plain fields as JSON. The
        /// delegates are nulled only while the option is serialised, as ShowKeyboard does, so the
        /// caller gets its object back unchanged.
        /// </summary>
        private static string ToConf<T>(KSBaseActionParam<T> option, out string success, out string fail, out string complete)
        {
            success = KSCallBackHandler.Add(option.success);
            fail = KSCallBackHandler.Add(option.fail);
            complete = KSCallBackHandler.Add(option.complete);

            var successAction = option.success;
            var failAction = option.fail;
            var completeAction = option.complete;
            option.success = null;
            option.fail = null;
            option.complete = null;
            string conf = JsonMapper.ToJson(option);
            option.success = successAction;
            option.fail = failAction;
            option.complete = completeAction;
            return conf;
        }

        /// <summary>
        /// stringData is data for a text encoding; for binary (encoding "binary" or none) data
        /// carries the bytes as base64 and binData gets them.
        /// </summary>
        public static void HandleReadFileCallback(string msg)
        {
            KSReadFileCallback callback = JsonMapper.ToObject<KSReadFileCallback>(msg);
            KSReadFileResponse response = new KSReadFileResponse
            {
                callbackId = callback.callbackId,
                errMsg = callback.errMsg
            };
            string encoding;
            readEncodings.Remove(callback.callbackId, out encoding);
            if (!string.IsNullOrEmpty(encoding) && encoding != "binary")
            {
                response.stringData = callback.data;
            }
            else if (callback.data != null)
            {
                response.binData = Convert.FromBase64String(callback.data);
            }
            KSCallBackHandler.Invoke(response, true);
        }

        public static void HandleStatCallback(string msg)
        {
            KSCallBackHandler.InvokeResponseCallback<KSStatResponse>(msg);
        }
    }
}
