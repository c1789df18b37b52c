using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using XLua;

/// <summary>
/// This holds the state shared by the scripts and, through CS, by the Lua game.
/// </summary>
public class XXConst
{
    public static int gameType;
    public static string appId;
    public static string adType;
    public static MonoBehaviour mainMono;
    public static bool isLocal;
    public static string loginIp;
    public static string loginPort;
    public static string resRootUrl;
    public static RuntimePlatform platform;
    public static string androidPkgName;
    public static int pkgType;
    public static int IMSDKAppID;
    public static string AgreementName;
    public static bool bSendToDD;
    public static string deviceID;

    //下载的配置
    public static Dictionary<string, string> configInfoDic;

    // The font bundle comes first, because XXMain.LoadFont_Server loads downloadBeforeStart[0].
    public static List<string> downloadBeforeStart = new List<string>() { "font.unity3d", "proto.unity3d", "lua.unity3d" };

    public static AssetBundle protoAB;
    public static AssetBundle luaAB;

    //lua入口文件
    public static string luaEnterFile = "GameMain";

    public static LuaFunction chatLF;
    public static LuaFunction callLuaFunc;
    public static LuaFunction getValueByKey;

    //lua注册的方法
    public static Dictionary<string, Action<string>> luaFunction = new Dictionary<string, Action<string>>();

    /// <summary>
    /// 获取设备ID
    /// </summary>
    public static void InitDeviceID()
    {
        deviceID = XXPlatformMgr.UnityCallNative("{\"cmd\": \"deviceId\"}");
    }

    /// <summary>
    /// The bytes of a Lua script: from the Lua bundle when it is loaded, else from
    /// Application.dataPath/Lua/NAME.lua. A missing script gives null.
    /// </summary>
    public static byte[] GetLua(string name)
    {
        if (luaAB != null)
        {
            TextAsset asset = luaAB.LoadAsset<TextAsset>(name);
            return asset != null ? asset.bytes : null;
        }
        string path = Application.dataPath + "/Lua/" + name + ".lua";
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }
}
