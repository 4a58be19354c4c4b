using LitJson;
using System;
using System.Collections.Generic;

namespace IXBERO
{
    /// <summary>
    /// Envelope the host sends for each request reply. res is itself a JSON string and is parsed
    /// separately into the result type.
    /// </summary>
    public class KSJSCallback
    {
        public string callbackId;
        public string type;  //complete/success/fail
        public string res;
    }

    /// <summary>
    /// Result given to the plain callbacks. errMsg is its only field, and it stays null when the
    /// reply had an empty result.
    /// </summary>
    public class GeneralCallbackResult {
        public String errMsg;
    }

    /// <summary>
    /// Base for file responses. callbackId ties a reply to the request that caused it.
    /// </summary>
    public class KSBaseResponse
    {
        public String callbackId;
        public String errMsg;
    }

    /// <summary>
    /// Callback set for one request. All three receive the same response type T.
    /// </summary>
    public class KSBaseActionParam<T>
    {
        public Action<T> success;

        public Action<T> fail;

        public Action<T> complete;
    }

    [Serializable]
    public class LaunchOptions
    {
        //场景值，参考场景值说明
        public string showFrom;
        public string scene;
        //来源信息
        public string from;
        //支持 url 携带参数，使用示例略。
        public Dictionary<string, string> query;
    }

    /// <summary>
    /// Same shape as GetStorageInfoSuccessCallbackOption, but returned directly instead of through
    /// a callback. Sizes are in KB, so currentSize 512 with limitSize 10240 means 5% of the quota
    /// is used.
    /// </summary>
    public class GetStorageInfoSyncOption
    {
        /// <summary>
        /// 当前占用的空间大小, 单位KB
        /// </summary>
        public Double currentSize;
        /// <summary>
        ///当前storage的key
        /// </summary>
        public String[] keys;
        /// <summary>
        /// 限制的空间大小，单位KB 
        /// </summary>
        public Double limitSize;
    }

    /// <summary>
    /// Only success receives storage details. fail and complete get just a GeneralCallbackResult.
    /// </summary>
    public class GetStorageInfoOption
    {
        /// <summary>
        /// 接口调用的回调函数，
        /// </summary>
        public Action<GeneralCallbackResult> complete;
        /// <summary>
        /// 接口调用失败的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> fail;
        /// <summary>
        /// 接口调用成功的回调函数
        /// </summary>
        public Action<GetStorageInfoSuccessCallbackOption> success;
    }

    public class GetStorageInfoSuccessCallbackOption
    {
        /// <summary>
        /// 当前占用的空间大小, 单位KB
        /// </summary>
        public Double currentSize;
        /// <summary>
        ///当前storage的key
        /// </summary>
        public String[] keys;
        /// <summary>
        /// 限制的空间大小，单位KB 
        /// </summary>
        public Double limitSize;
    }

    public class RemoveStorageOption
    {
        /// <summary>
        /// 本地缓存中指定的 key
        /// </summary>
        public String key;
        /// <summary>
        /// 	接口调用的回调函数，
        /// </summary>
        public Action<GeneralCallbackResult> complete;
        /// <summary>
        /// 接口调用失败的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> fail;
        /// <summary>
        /// 	接口调用成功的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> success;
    }

    /// <summary>
    /// Field names are the JSON keys exchanged with the host, so renaming one stops it from
    /// receiving its value. The same holds for every data type in this file.
    /// </summary>
    public class KSSystemInfo
    {
        /// <summary>
        /// 是否相册授权
        /// </summary>
        public bool albumAuthorized;
        /// <summary>
        /// 蓝牙的系统开关, 仅IOS平台
        /// </summary>
        public bool bluetoothEnabled;
        /// <summary>
        ///	手机品牌 
        /// </summary>
        public String brand;
        /// <summary>
        /// 	是否相机授权
        /// </summary>
        public bool cameraAuthorized;
        /// <summary>
        /// 	设备方向
        /// </summary>
        public String deviceOrientation;
        /// <summary>
        /// 启动的上下文
        /// </summary>
        public Host host;
        /// <summary>
        /// 设置里选择的应用语言 	微信语言、系统语言
        /// </summary>
        public String language;
        /// <summary>
        /// 是否定位授权
        /// </summary>
        public bool locationAuthorized;
        /// <summary>
        /// 是否开启定位系统开关
        /// </summary>
        public bool locationEnabled;
        /// <summary>
        /// 是否开启模糊定位 iOS 14 以上支持
        /// </summary>
        public bool locationReducedAccuracy;
        /// <summary>
        /// 是否麦克风授权
        /// </summary>
        public bool microphoneAuthorized;
        /// <summary>
        /// 	手机型号
        /// </summary>
        public String model;
        /// <summary>
        /// 是否通知横幅授权  iOS独有
        /// </summary>
        public bool notificationAlertAuthorized;
        /// <summary>
        /// 	是否通知授权
        /// </summary>
        public bool notificationAuthorized;
        /// <summary>
        /// 是否通知角标授权   iOS独有
        /// </summary>
        public bool notificationBadgeAuthorized;
        /// <summary>
        /// 	是否通知声音授权    iOS独有
        /// </summary>
        public bool notificationSoundAuthorized;
        /// <summary>
        /// 设备像素比
        /// </summary>
        public double pixelRatio;
        /// <summary>
        /// 客户端平台
        /// </summary>
        public String platform;
        /// <summary>
        /// 	在竖屏正方向下的安全区域
        /// </summary>
        public SafeArea safeArea;
        /// <summary>
        /// 屏幕高度
        /// </summary>
        public double screenHeight;
        /// <summary>
        /// 屏幕宽度
        /// </summary>
        public double screenWidth;
        /// <summary>
        /// 	状态栏的高度
        /// </summary>
        public double statusBarHeight;
        /// <summary>
        /// 	系统版本
        /// </summary>
        public String system;
        /// <summary>
        /// 当前应用的版本
        /// </summary>
        public String version;
        /// <summary>
        /// WiFi的系统开关
        /// </summary>
        public bool wifiEnabled;
        /// <summary>
        /// 	可使用窗口高度
        /// </summary>
        public double windowHeight;
        /// <summary>
        /// 	可使用窗口宽度
        /// </summary>
        public double windowWidth;
    }

    /// <summary>
    /// value is the text the host reports with input, confirm and complete events.
    /// </summary>
    public class OnKeyboardInputListenerResult
    {
        public String value;
    }

    /// <summary>
    /// This option holds only callbacks, so HideKeyboard sends the host no settings.
    /// </summary>
    public class HideKeyboardOption
    {

        /// <summary>
        /// 接口调用的回调函数，
        /// </summary>
        public Action<GeneralCallbackResult> complete;
        /// <summary>
        /// 接口调用失败的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> fail;
        /// <summary>
        /// 接口调用成功的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> success;
    }

    /// <summary>
    /// Only the first five fields reach the host, because ShowKeyboard strips the three callbacks
    /// before serializing. maxLength is a double and is written as a JSON number.
    /// </summary>
    public class ShowKeyboardOption
    {
        /// <summary>
        /// 是否保留当前输入框焦点
        /// </summary>
        public bool confirmHold;
        /// <summary>
        /// 设置键盘右下角按钮的文字，仅在type为‘text’时生效
        /// </summary>
        public string confirmType;
        /// <summary>
        /// 键盘输入框中的预置初始化文本
        /// </summary>
        public string defaultValue;
        /// <summary>
        /// 输入框允许输入的最大字符数, 前端限制符数量
        /// </summary>
        public double maxLength;
        /// <summary>
        /// 多行输入
        /// </summary>
        public bool multiple;
        /// <summary>
        /// 接口调用的回调函数，
        /// </summary>
        public Action<GeneralCallbackResult> complete;
        /// <summary>
        /// 接口调用失败的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> fail;
        /// <summary>
        /// 接口调用成功的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> success;
    }

    public class Host
    {
        /// <summary>
        /// 小程序 App ID
        /// </summary>
        public String appId;
    }

    /// <summary>
    /// The edges and the size agree: width = right − left and height = bottom − top. For example,
    /// left 0 and right 375 give width 375.
    /// </summary>
    public class SafeArea
    {
        /// <summary>
        /// 安全区域右下角的y坐标
        /// </summary>
        public Double bottom;
        /// <summary>
        /// 	安全区域的高度，单位逻辑像素
        /// </summary>
        public Double height;
        /// <summary>
        /// 	安全区域左上角的x坐标
        /// </summary>
        public Double left;
        /// <summary>
        /// 	安全区域右下角的x坐标
        /// </summary>
        public Double right;
        /// <summary>
        /// 安全区域左上角的y坐标
        /// </summary>
        public Double top;
        /// <summary>
        /// 	安全区域的宽度，单位逻辑像素
        /// </summary>
        public Double width;
    }

    public class GetSystemInfoOption
    {
        /// <summary>
        /// 接口调用的回调函数，
        /// </summary>
        public Action<GeneralCallbackResult> complete;
        /// <summary>
        /// 接口调用失败的回调函数
        /// </summary>
        public Action<GeneralCallbackResult> fail;
        /// <summary>
        /// 接口调用成功的回调函数
        /// </summary>
        public Action<KSSystemInfo> success;
    }

    public class OnShowCallbackResult
    {
        /// <summary>
        /// 场景值
        /// </summary>
        public string showFrom;

        public string scene;

        /// <summary>
        /// 	启动小程序的 query 参数
        /// </summary>
        public Dictionary<string, string> query;
    }

    /// <summary>
    /// errCode is sent alongside the inherited errMsg.
    /// </summary>
    public class KSTextResponse : KSBaseResponse
    {
        public int errCode;
    }

    /// <summary>
    /// byteLength is reported together with the text in data.
    /// </summary>
    public class KSReadFileCallback : KSTextResponse
    {
        //文本信息
        public string data;
        public int byteLength;
    }

    public class KSReadFileResponse : KSBaseResponse
    {
        /// <summary>
        /// 文本信息
        /// </summary>
        public byte[] binData;
        public String stringData;
    }

    public class KSStatInfo
    {
        public int mode;
        public int size;
        /// <summary>
        /// 文件最近一次被访问的时间戳（以毫秒为单位），下面type: file才会有此值。
        /// </summary>
        public long lastAccessedTime;
        /// <summary>
        /// 文件最近一次被修改的时间戳（以毫秒为单位），下面type: file才会有此值
        /// </summary>
        public long lastModifiedTime;
    }

    public class KSStat
    {
        /// <summary>
        /// 路径
        /// </summary>
        public string path;
        /// <summary>
        /// 状态信息
        /// </summary>
        public KSStatInfo stats;
    }

    public class KSStatResponse : KSBaseResponse
    {
        public List<KSStat> stats;
        public KSStatInfo one_stat;
    }

    /// <summary>
    /// recursive defaults to true here. In MkdirParam it defaults to false.
    /// </summary>
    public class KSStatOption : KSBaseActionParam<KSStatResponse>
    {
        /// <summary>
        /// 路径
        /// </summary>
        public string path;
        /// <summary>
        ///是否递归获取目录下的每个文件的 Stats 信息
        /// </summary>
        public bool recursive = true;
    }

    /// <summary>
    /// position and length are nullable, so an unset value can be told apart from an explicit 0.
    /// </summary>
    public class ReadFileParam : KSBaseActionParam<KSReadFileResponse>
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        public string filePath;
        /// <summary>
        /// 文件编码格式
        /// </summary>
        public string encoding;
        /// <summary>
        /// 从文本第几个字符开始读，如果不传则从前面开始读取。 encoding 不为 binary 时，该参数无效
        /// </summary>
        public long? position;
        /// <summary>
        /// 指定文件的长度，如果不传则读到文件末尾。 encoding 不为 binary 时，该参数无效
        /// </summary>
        public long? length;
    }


    /// <summary>
    /// The byte-array counterpart of WriteFileStringParam. encoding defaults to "utf8" unless set.
    /// </summary>
    public class WriteFileParam : KSBaseActionParam<KSTextResponse>
    {
        /// <summary>
        /// 要写入的文件的路径
        /// </summary>
        public string filePath;
        /// <summary>
        /// 写入的文本或二进制数据
        /// </summary>
        public byte[] data;
        /// <summary>
        /// 指定写入文件的字符编码
        /// </summary>
        public string encoding = "utf8";
    }

    public class AccessParam : KSBaseActionParam<KSTextResponse>
    {
        /// <summary>
        /// 要判断是否存在的文件/目录路径
        /// </summary>
        public string path;
    }

    public class CopyFileParam : KSBaseActionParam<KSTextResponse>
    {
        /// <summary>
        /// 源文件路径，只可以是普通文件
        /// </summary>
        public string srcPath;
        /// <summary>
        /// 目标文件路径，只可以是普通文件
        /// </summary>
        public string destPath;
    }

    /// <summary>
    /// The string counterpart of WriteFileParam, with the same "utf8" default.
    /// </summary>
    public class WriteFileStringParam : KSBaseActionParam<KSTextResponse>
    {
        /// <summary>
        /// 要写入的文件的路径
        /// </summary>
        public string filePath;
        /// <summary>
        /// 写入的文本或二进制数据
        /// </summary>
        public string data;
        /// <summary>
        /// 指定写入文件的字符编码
        /// </summary>
        public string encoding = "utf8";
    }

    public class UnlinkParam : KSBaseActionParam<KSTextResponse>
    {
        /// <summary>
        /// 要删除的文件路径
        /// </summary>
        public string filePath;
    }

    /// <summary>
    /// recursive defaults to false. The a/b/c/d example above needs it set to true when a does not
    /// yet exist.
    /// </summary>
    public class MkdirParam : KSBaseActionParam<KSTextResponse>
    {
        /// <summary>
        /// 创建的目录路径
        /// </summary>
        public string dirPath;
        /// <summary>
        /// 是否在递归创建该目录的上级目录后再创建该目录。如果对应的上级目录已经存在，则不创建该上级目录。
        /// 如 dirPath 为 a/b/c/d 且 recursive 为 true，将创建 a 目录，再在 a 目录下创建 b 目录，以此类推直至创建 a/b/c 目录下的 d 目录。
        /// </summary>
        public bool recursive;
    }
}
