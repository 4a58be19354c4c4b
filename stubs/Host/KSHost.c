/*
 * Stand-in for the host app's side of the SDK's [DllImport("__Internal")] entry points; the host
 * app can't be had here. Built into lib__Internal.so beside the assemblies, where .NET looks for
 * "__Internal". Each entry point forwards to the C# host stand-in (KSHost.cs), whose methods
 * KSHost_Bind sets by name; it holds no logic of its own.
 */
#include <stddef.h>
#include <string.h>

typedef const char *str;
typedef const unsigned char *bytes;
typedef void *fn;

#define ENTRIES(X) \
    X(void, KSInitializeSDK, (str version), (version)) \
    X(str, KSGetLaunchOptionSync, (void), ()) \
    X(void, KSStorageSetIntSync, (str key, int value), (key, value)) \
    X(int, KSStorageGetIntSync, (str key, int defaultValue), (key, defaultValue)) \
    X(void, KSStorageSetStringSync, (str key, str value), (key, value)) \
    X(str, KSStorageGetStringSync, (str key, str defaultValue), (key, defaultValue)) \
    X(void, KSStorageSetFloatSync, (str key, float value), (key, value)) \
    X(float, KSStorageGetFloatSync, (str key, float defaultValue), (key, defaultValue)) \
    X(void, KSStorageDeleteAllSync, (void), ()) \
    X(void, KSStorageDeleteKeySync, (str key), (key)) \
    X(int, KSStorageHasKeySync, (str key), (key)) \
    X(void, KS_GetStorageInfo, (str conf, str id), (conf, id)) \
    X(str, KS_GetStorageInfoSync, (void), ()) \
    X(void, KS_SetStorageSync, (str key, str data), (key, data)) \
    X(str, KS_GetStorageSync, (str key), (key)) \
    X(void, KS_RemoveStorage, (str conf, str id), (conf, id)) \
    X(void, KS_RemoveStorageSync, (str key), (key)) \
    X(str, KS_GetSystemInfoSync, (void), ()) \
    X(void, KS_GetSystemInfo, (str conf, str id), (conf, id)) \
    X(str, KSGetUserDataPath, (void), ()) \
    X(void, KS_OnHide, (void), ()) \
    X(void, KS_OffHide, (void), ()) \
    X(void, KS_OnShow, (void), ()) \
    X(void, KS_OffShow, (void), ()) \
    X(void, KS_RegisterUDPSocketOnMessageCallback, (fn f), (f)) \
    X(void, KS_RegisterRadNetOnMessageCallback, (fn f), (f)) \
    X(void, KS_RegisterRadNetOnConnectCallback, (fn f), (f)) \
    X(void, KS_RegisterRadNetOnLastPingCallback, (fn f), (f)) \
    X(str, KSCreateRewardedVideoAd, (str conf), (conf)) \
    X(str, KSShowAD, (str id, str succ, str fail), (id, succ, fail)) \
    X(str, KSDestroyAD, (str id), (id)) \
    X(str, KSLoginToJS, (void), ()) \
    X(str, KSCheckSession, (void), ()) \
    X(str, KSPayToJs, (str conf), (conf)) \
    X(str, KSShareToJS, (str param), (param)) \
    X(void, KSAddCommonUse, (str conf, str id), (conf, id)) \
    X(void, KSCheckCommonUse, (str conf, str id), (conf, id)) \
    X(void, KSAddShortcut, (str conf, str id), (conf, id)) \
    X(void, KSCheckShortcut, (str conf, str id), (conf, id)) \
    X(str, KS_Login, (str conf, int id), (conf, id)) \
    X(str, KS_CheckSession, (str conf, int id), (conf, id)) \
    X(str, KS_OpenSetting, (str conf, int id), (conf, id)) \
    X(str, KS_GetSetting, (str conf, int id), (conf, id)) \
    X(str, KS_GetUserInfo, (str conf, int id), (conf, id)) \
    X(str, KS_GetRoomInfo, (str conf, int id), (conf, id)) \
    X(str, KS_Authorize, (str conf, int id), (conf, id)) \
    X(void, KS_ShowKeyboard, (str conf, str id), (conf, id)) \
    X(void, KS_HideKeyboard, (str conf, str id), (conf, id)) \
    X(void, KS_OnKeyboardInput, (void), ()) \
    X(void, KS_OffKeyboardInput, (void), ()) \
    X(void, KS_OnKeyboardConfirm, (void), ()) \
    X(void, KS_OffKeyboardConfirm, (void), ()) \
    X(void, KS_OnKeyboardComplete, (void), ()) \
    X(void, KS_OffKeyboardComplete, (void), ()) \
    X(int, KS_create_instance, (void), ()) \
    X(void, KS_connect, (int instance, int id, str param), (instance, id, param)) \
    X(void, KS_send, (int instance, bytes buffer, int length, str param), (instance, buffer, length, param)) \
    X(void, KS_getLastPing, (int instance, int id), (instance, id)) \
    X(void, KS_closeConnection, (int instance), (instance)) \
    X(void, KS_onReceive, (int instance), (instance)) \
    X(void, KS_offReceive, (int instance), (instance)) \
    X(void, KS_destroy, (int instance), (instance)) \
    X(void, KS_shutdown, (int instance, int option), (instance, option)) \
    X(str, KS_CreateUDPSocket, (void), ()) \
    X(int, KS_UDPSocketBind, (str id, str conf), (id, conf)) \
    X(void, KS_UDPSocketClose, (str id), (id)) \
    X(void, KS_UDPSocketOnListening, (str id), (id)) \
    X(void, KS_UDPSocketOffListening, (str id), (id)) \
    X(void, KS_UDPSocketOnError, (str id), (id)) \
    X(void, KS_UDPSocketOffError, (str id), (id)) \
    X(void, KS_UDPSocketOnClose, (str id), (id)) \
    X(void, KS_UDPSocketOffClose, (str id), (id)) \
    X(void, KS_UDPSocketOnMessage, (str id, int needInfo), (id, needInfo)) \
    X(void, KS_UDPSocketOffMessage, (str id), (id)) \
    X(void, KS_UDPSocketSendString, (str id, str data, str param), (id, data, param)) \
    X(void, KS_UDPSocketSendBuffer, (str id, bytes buffer, int length, str param), (id, buffer, length, param)) \
    X(void, KS_ReadFile, (str conf, str success, str fail, str complete), (conf, success, fail, complete)) \
    X(void, KS_WriteFile, (str conf, bytes data, int length, str success, str fail, str complete), (conf, data, length, success, fail, complete)) \
    X(void, KS_WriteStringFile, (str conf, str success, str fail, str complete), (conf, success, fail, complete)) \
    X(void, KS_Access, (str conf, str success, str fail, str complete), (conf, success, fail, complete)) \
    X(void, KS_CopyFile, (str conf, str success, str fail, str complete), (conf, success, fail, complete)) \
    X(void, KS_Unlink, (str conf, str success, str fail, str complete), (conf, success, fail, complete)) \
    X(void, KS_Mkdir, (str conf, str success, str fail, str complete), (conf, success, fail, complete)) \
    X(void, KS_Stat, (str conf, str success, str fail, str complete), (conf, success, fail, complete))

/* Each entry point, and the pointer to the C# method it forwards to. */
#define FORWARD(ret, name, params, args) \
    static ret (*name##_to) params; \
    ret name params { return name##_to args; }
ENTRIES(FORWARD)

#define SLOT(ret, name, params, args) { #name, (void **)&name##_to },
static const struct { const char *name; void **to; } slots[] = { ENTRIES(SLOT) };

/* Called by the C# stand-in at start, once for each of its entry point methods. */
void KSHost_Bind(const char *name, void *to)
{
    for (size_t i = 0; i < sizeof slots / sizeof slots[0]; i++)
    {
        if (strcmp(slots[i].name, name) == 0)
        {
            *slots[i].to = to;
        }
    }
}
