/*
 * Drives game startup as a MonoBehaviour that stays alive across scene loads. Awake and Start copy
 * inspector settings into the static XXConst and scale the UI to a 1280x720 design. Start then
 * unpacks the bundled resources when needed and passes control to XXUpdateView. XXMain_LoadFont
 * and XXMain_UpdateEnd are public entry points for the later stages: they register fonts, load the
 * proto bundle and, a moment later, start the Lua VM and store its entry functions. Application
 * lifecycle events and logged exceptions go to Lua handlers looked up in XXConst.luaFunction. The
 * class also posts text messages to a given URL, shows an FPS label in test packages, and keeps
 * dependent inspector fields in step in OnValidate.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System;
using XLua;
using LuaDLL = XLua.LuaDLL;
using FairyGUI;
using System.Net;
using Newtonsoft.Json;

public class XXMain : MonoBehaviour {
    
    /// <summary>
    /// Cast to int for XXConst.gameType, and other code compares against these same casts.
    /// </summary>
    public enum GameType{
        魔力 = 0,
        石器
    }

    // 占位
    [Header("------------------------------------")]
    [Header("-----------当前游戏->石器-----------")]
    [Header("------------------------------------")]
    [Tooltip("占位")]
    public bool nothing;

    /// <summary>
    /// Each value is an index into ipConfig in Start and into configConfig in OnValidate, so its
    /// position must match those lists.
    /// </summary>
    public enum LoginServer {
        新石器测试服=0,
        新石器正式服=1,

        曾经理 = 2,

        李威 = 3,

        李磊 = 4,

        吴林清 = 5,

        方敏 = 6

    }
    [Header("登录服务器->")] public LoginServer loginIp;
    public enum PkgType {
        测试,
        正式
    }
    /// <summary>
    /// Any value other than 正式 turns on the FPS overlay drawn by OnGUI and Update; the value is
    /// also copied to XXConst.pkgType as an int.
    /// </summary>
    [Header("打包类型->(用于屏蔽测试使用的相关显示,例如GM工具,错误弹窗,聊天标识)")] public PkgType pkgType = PkgType.正式;

    public enum ResLoadType {Local, Remote}
    /// <summary>
    /// Local sets XXConst.isLocal. That skips the zip extraction, loads fonts from Resources, and
    /// skips loading the proto and Lua bundles.
    /// </summary>
    [Header("资源加载模式->")] public ResLoadType loadType;
    public enum ResLoadUrl {
        外网测试服1,预生产服,正式服
    }
    public enum IMSDKAppIDType {
        测试服_1400590671,
        正式服_1400677087
    }

    [Header("IMSDKAppIDType")]
    public IMSDKAppIDType sdkAppIDType;

    /// <summary>
    /// Read only in LoadLua: when true in Remote mode, lua.unity3d is not loaded into
    /// XXConst.luaAB.
    /// </summary>
    [Header("加载本地脚本(Remote模式下有效)")]
    public bool loadLocalLua;

    /// <summary>
    /// Holds the loginIp that OnValidate saw last. Starting at -1 makes the first validation apply
    /// the dependent defaults.
    /// </summary>
    [HideInInspector]
    public int lastSelectLoginIp = -1;
    /// <summary>
    /// Host and port for each LoginServer value. Start copies the pair at index (int)loginIp into
    /// XXConst.loginIp and loginPort, and a blank port is copied as it is.
    /// </summary>
    public List<List<string>> ipConfig = new List<List<string>>() {
        new List<string>(){ "http://172.16.3.251","20000" }, //测试服外网->.1
        new List<string>(){ "https://api.gameserver.example","" },
        new List<string>(){ "192.168.0.128","20000" },
        new List<string>(){ "192.168.0.11","20000" },
        new List<string>(){ "172.16.3.19","20000" },
        new List<string>(){ "192.168.0.159","20000" },
        new List<string>(){ "172.16.3.10","20000" },
    };//sockert连接

    //资源服连接
    [HideInInspector] 
    public string resourceIP = "https://config-cdn.example/config/";

    //IMSDK AppID列表
    [HideInInspector]
    public List<int> sdkAppIDConfig = new List<int>()
    {
        0,0
    };

    //配置文件名称
    [Header("配置文件名称->")] public string configFileName = "config"; 

    //连接配置文件列表
    [HideInInspector]
    public List<string> configConfig = new List<string>()
    {
       "config" , "config_belriren"
    };

    /// <summary>
    /// Copied to XXConst.androidPkgName only on Android; other platforms get an empty string.
    /// </summary>
    public string androidPkgName = "com.garvovan.ml";

    [Header("AppId")]
    public string AppId = "YOUR_APP_ID";

    /// <summary>
    /// Copied to XXConst.AgreementName in Start; XXAgreementView uses it to pick which agreement
    /// texts to fetch.
    /// </summary>
    [Header("隐私协议名称")]
    public string AgreementName = "default";


    [Header("大渠道类型")]
    public string AdType = "zalnerex";

    /// <summary>
    /// Drops the socket connection when this object is destroyed.
    /// </summary>
    private void OnDestroy() {
        XXSocketHelper.SktHelp_Instance.XXSkt_Disconnect(0);
        Debug.Log("------XXMain OnDestroy()");
    }

    private void Awake() {

        // Set in code, not from the inspector, and before this object's Start runs.
        XXConst.gameType = (int)GameType.石器;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        UIPackage.unloadBundleByFGUI = false;
        XXConst.appId = AppId;
        XXConst.adType = AdType;
    }

    /// <summary>
    /// 初始化Bugly
    /// </summary>
    public void InitSdk()
    {
        Debug.Log("initsdk()");
        BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
        BuglyAgent.EnableExceptionHandler();
        // With auto quit turned off, Bugly leaves the app running after it handles an exception.
        BuglyAgent.ConfigAutoQuitApplication(false);
    }
   
    // Use this for initialization
    void Start () {
        // Keeps this object across scene loads, since XXConst.mainMono hosts coroutines such as
        // the one SendToDD starts.
        DontDestroyOnLoad(this);
        XXConst.mainMono = this;
        XXConst.isLocal = loadType == ResLoadType.Local;
        XXConst.loginIp = ipConfig[(int)loginIp][0];
        XXConst.loginPort = ipConfig[(int)loginIp][1];
        XXConst.resRootUrl = resourceIP;
        // Any platform other than iPhone or Android, editors included, is recorded as
        // WindowsPlayer.
        XXConst.platform = Application.platform == RuntimePlatform.IPhonePlayer ? RuntimePlatform.IPhonePlayer : (Application.platform == RuntimePlatform.Android ? RuntimePlatform.Android : RuntimePlatform.WindowsPlayer);
        XXConst.androidPkgName = XXConst.platform == RuntimePlatform.Android ? androidPkgName : "";
        
        XXConst.pkgType = (int)this.pkgType;
        XXConst.IMSDKAppID = this.sdkAppIDConfig[(int) sdkAppIDType];
        XXConst.AgreementName = this.AgreementName;
        XXPath.Init();
        // Scales to the 1280x720 design by the smaller of the two ratios, so the whole design
        // fits: on 2560x1080, w is 2 and h is 1.5, which gives 1.5.
        var w = GRoot.inst.width / 1280.0f;
        var h = GRoot.inst.height / 720;
        GRoot.inst.SetContentScaleFactor(Math.Min(w, h));
        UIConfig.bringWindowToFrontOnClick = false;
        //自定义图片资源加载
        UIObjectFactory.SetLoaderExtension(typeof(XXGLoader));
        
        // XXUpdateView starts only after extraction finishes or is skipped, and this callback also
        // runs when extraction fails.
        UnzipLocalFile(() =>
        {
            XXUpdateView.Start(this);
        });
    }


    /// <summary>
    /// 安卓游戏下载完成执行
    /// </summary>
    public void XXMain_LoadFont()
    {
        if (XXConst.isLocal)
        {
            LoadFont_Local();
        }
        else
        {
            LoadFont_Server();
        }
        
    }


    /// <summary>
    /// 补偿资源下载完成之后加载
    /// </summary>
    public void XXMain_UpdateEnd()
    {
        // A GameObject named GameManager must exist in the scene to receive both components.
        GameObject.Find("GameManager").AddComponent<SoundManager>();
        GameObject.Find("GameManager").AddComponent<HttpManager>();
        //需要更新后加载
        LoadProto();
        Invoke("LoadLua", 0.1f);      
        // The exception hook is added only here, so exceptions logged before this point are not
        // forwarded.
        Application.logMessageReceived += Application_logMessageReceived;
    }



    /// <summary>
    /// 加载本地字体
    /// </summary>
    public void LoadFont_Local()
    {
        string[] _fontKeys;
        //本地文件路径 
        string _path = "Font/";

        //以前SQ有独立字体的功能
        _path = "Font_SQ/";

        //默认字体名称
        string _fontName = "simhei";
        // Scans the project's Resources/Font_SQ folder on disk for .ttf files. Each key is the
        // file name without its folder or extension, e.g. .../Resources/Font_SQ/simhei.ttf becomes
        // simhei.
        string[] _fontFiles = System.IO.Directory.GetFiles(Application.dataPath + "/Resources/" + _path, "*.ttf");
        _fontKeys = new string[_fontFiles.Length];
        for (int i = 0; i < _fontFiles.Length; i++)
        {
            _fontKeys[i] = _fontFiles[i].Substring(0, _fontFiles[i].LastIndexOf(".")).Substring(_fontFiles[i].LastIndexOf("/") + 1);
        }
        for (int i = 0; i < _fontKeys.Length; i++)
        {
            // Loads each font by its Resources path, e.g. Font_SQ/simhei. Fonts with no family
            // names are skipped; the rest are registered under the asset name, with the first
            // family name as the DynamicFont name.
            Font font = Resources.Load(_path + _fontKeys[i], typeof(Font)) as Font;
            if (font != null)
            {
                if (font.fontNames.Length <= 0)
                {
                    continue;
                }

                FontManager.RegisterFont(new DynamicFont()
                {
                    nativeFont = font,
                    name = font.fontNames[0],
                }, font.name);
            }
        }
        UIConfig.defaultFont = _fontName;
    }
    /// <summary>
    /// 更新完加载字体
    /// </summary>
    private void LoadFont_Server()
    {
        string _path = XXPath.resourcePath + XXConst.downloadBeforeStart[0];
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            _path = "file:///" + _path;
        }
        XXDownload.DownloadFile(_path, "", delegate (XXDownload.XXDownEnum result, byte[] _data) {
            // When the bundle can't be read, the fonts in Resources are used instead.
            if (result == XXDownload.XXDownEnum.error)
            {
                LoadFont_Local();
                return;
            }
            // Every asset in the bundle is loaded as a Font, and fonts with no family names are
            // skipped.
            AssetBundle bundle = AssetBundle.LoadFromMemory(_data);
            string[] assetNames = bundle.GetAllAssetNames();

            foreach (var a in assetNames)
            {
                Font font = bundle.LoadAsset<Font>(a);
                if (font.fontNames.Length <= 0)
                {
                    continue;
                }
                FontManager.RegisterFont(new DynamicFont(font.fontNames[0], font), font.name);
            }
            // The config dictionary must already hold default_font at this point, since the
            // indexer throws on a missing key.
            UIConfig.defaultFont = XXConst.configInfoDic["default_font"];
        }, 5, false);
    }

    /// <summary>
    /// 加载Proto文件
    /// </summary>
    private void LoadProto()
    {
        if (!XXConst.isLocal)
        {
            // Runs only in Remote mode; the bundle is kept in XXConst.protoAB for other code to
            // read.
            XXConst.protoAB = AssetBundle.LoadFromFile(XXPath.resourcePath + "proto.unity3d");
        }
    }

    /// <summary>
    /// 加载Lua代码
    /// </summary>
    private void LoadLua()
    {
        // The Lua bundle is loaded before the VM runs any script, and only in Remote mode without
        // loadLocalLua.
        if (!XXConst.isLocal)
        {
            if (!loadLocalLua)
            {
                XXConst.luaAB = AssetBundle.LoadFromFile(XXPath.resourcePath + "lua.unity3d");
            }
        }
        XLua.LuaEnv lua = InitLuaEnvironment();

        // Runs the entry script under the chunk name GameMain. It then stores three global Lua
        // functions in XXConst so C# can call them later.
        lua.DoString(XXConst.GetLua(XXConst.luaEnterFile), "GameMain");
        XXConst.chatLF = lua.Global.Get<XLua.LuaFunction>("RecvIMChatMsgInfo");
        XXConst.callLuaFunc = lua.Global.Get<XLua.LuaFunction>("CCallLuaFunc");
        XXConst.getValueByKey = lua.Global.Get<XLua.LuaFunction>("GetLuaValueByKey");
    }
    /// <summary>
    /// 初始化lua虚拟机
    /// </summary>
    /// <returns></returns>
    private XLua.LuaEnv InitLuaEnvironment()
    {
        XLua.LuaEnv env = new XLua.LuaEnv();
        // require names go to XXConst.GetLua with every ".lua" removed, e.g.
        // require("game.main.lua") asks for game.main.
        env.AddLoader((ref string filename) => {
            return XXConst.GetLua(filename.Replace(".lua", ""));
        });
        // Registers native libraries so Lua code can require rapidjson, lpeg and protobuf by these
        // names.
        env.AddBuildin("rapidjson", LuaDLL.Lua.LoadRapidJson);
        env.AddBuildin("lpeg", LuaDLL.Lua.LoadLpeg);
        env.AddBuildin("protobuf", LuaDLL.Lua.LoadLuaProfobuf);
        return env;
    }
    void OnApplicationFocus(bool isFocus)
    {
        // Lua handlers are optional, so each lifecycle callback first checks XXConst.luaFunction
        // for its key. Any focus change reports enter.
        if (XXConst.luaFunction.ContainsKey("OnBackground")) {
            XXConst.luaFunction["OnBackground"].Invoke("enter");
        }
    }
    void OnApplicationPause(bool isPause)
    {
        if (XXConst.luaFunction.ContainsKey("OnBackground"))
        {
            // Pausing reports back and resuming reports enter.
            if (isPause)
            {
                XXConst.luaFunction["OnBackground"].Invoke("back");
            }
            else
            {
                XXConst.luaFunction["OnBackground"].Invoke("enter");
            }
        }
    }

    void OnApplicationQuit()
    {
        if (XXConst.luaFunction.ContainsKey("OnBackground"))
        {
            XXConst.luaFunction["OnBackground"].Invoke("exit");
        }
    }
    /// <summary>
    /// 用于C#分平台调用
    /// </summary>
    public void OnJavaCall(string msg)
    {
        // Passes the native message on to XXPlatformMgr unchanged.
        XXPlatformMgr.NativeCallUnity(msg);
    }
    #region crash报警
    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // Only exceptions are handled. Each goes to Bugly, then, if Lua registered an Exception
        // handler, to that handler as condition and stack trace joined by two underscores.
        if (type == LogType.Exception) {
            BuglyAgent.ReportException("Exception", condition, stackTrace);
            if (XXConst.luaFunction.ContainsKey("Exception")) {
                XXConst.luaFunction["Exception"].Invoke(condition + "__" + stackTrace);
            }
        }
    }
    

    public static void SendToDD(string _msg, string url)
    {
        // XXConst.mainMono must already be this XXMain, which Start sets, for the cast and the
        // coroutine to work.
        XXConst.mainMono.StartCoroutine(((XXMain)XXConst.mainMono).SendToDDIE(_msg, url));
    }

    public IEnumerator SendToDDIE(string _msg, string url)
    {
        // Nothing is sent when XXConst.bSendToDD is off or on a Windows player build.
        if(!XXConst.bSendToDD)
            yield break;
        if (Application.platform == RuntimePlatform.WindowsPlayer)
            yield break;
        try
        {
            // Double quotes become single quotes and the text is wrapped in spaces, then
            // JSON-escaped: say "hi" becomes the content " say 'hi' ".
            string text = _msg.Replace("\"", "\'");

            //定义request并设置request的路径
            WebRequest request= WebRequest.Create(url);
            request.Method= "POST";
            request.ContentType= "application/json";

            string requestString =
            "{ \"msgtype\": \"text\", \"text\": {\"content\":  " + JsonConvert.ToString(" " + text + " ") + "}}";

            byte[] requestData = Encoding.UTF8.GetBytes(requestString);
            request.ContentLength = requestData.Length;
            // The request and the reply run as synchronous calls inside the coroutine's first
            // step; the reply body is read and then discarded.
            Stream newStream = request.GetRequestStream();
            //发送请求  
            newStream.Write(requestData, 0, requestData.Length);
            newStream.Close();

            //接受返回来的数据  
            using WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            using StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            reader.ReadToEnd();

        }
        catch (Exception e)
        {
            // Any failure is only logged, so callers get no error back.
            Debug.Log("SendToDD Error!!!!!!");
            Debug.Log(e);
        }

        yield return null;
    }

    public void OnLuaException(Exception ex ,string err)
    {
    }
    #endregion

    #region 测试显示帧数

    /// <summary>
    /// _time and _frameCount gather unscaled frame time until a one-second window closes.
    /// </summary>
    private float _time = 0;
    private int _frameCount = 0;
    private string _lbltxt;

    void OnGUI()
    {
        if(pkgType == PkgType.正式)
            return;
        GUIStyle _lblStyle = new GUIStyle(GUIStyle.none);
        _lblStyle.fontSize = 30;
        _lblStyle.fontStyle = FontStyle.Bold;
        _lblStyle.alignment = TextAnchor.UpperLeft;
        _lblStyle.normal.textColor = Color.white;
        // Shows the last computed rate, which stays empty until the first full second has passed.
        GUI.Label(new Rect(80, 125, 100, 100), _lbltxt, _lblStyle);
    }

    void Update()
    {
        if (pkgType == PkgType.正式)
            return;
        _time += Time.unscaledDeltaTime;
        _frameCount++;
        // Once a second has passed, the rate is frames over elapsed time, e.g. 58 frames in 1.02 s
        // gives 56.86; both counters then reset.
        if (_time >= 1f && _frameCount >= 1)
        {
            float fps = _frameCount / _time;
            _time = 0;
            _frameCount = 0;
            _lbltxt = fps.ToString("f2");
        }
    }

    #endregion

    #region Android

    /// <summary>
    /// res文件是否需要解压, 解压完成后回调
    /// </summary>
    public void UnzipLocalFile(Action _endCall)
    {
        // font.unity3d in the resource folder marks res.zip as already extracted; Local mode never
        // extracts.
        if (!File.Exists(XXPath.resourcePath + "font.unity3d") && !XXConst.isLocal)
        {
            string _path = XXPath.streamPath + "res.zip";
            Debug.Log("开始解压! path->" + _path);
            // res.zip is read from the streaming assets path through XXDownload. _endCall runs
            // whether reading succeeds or fails, so startup goes on either way.
            XXDownload.DownloadFile(_path, "", delegate (XXDownload.XXDownEnum result, byte[] _data) {
                if (result == XXDownload.XXDownEnum.error)
                {
                    Debug.Log("解压失败!");
                    _endCall();
                    return;
                }

                Debug.Log("解压读取文件->" + _data.Length);
                // A failed extraction is only logged, and _endCall still runs.
                bool _unzipped = XXUtil.UnzipFiles(_data, XXPath.resourcePath);
                Debug.Log("解压完成>> " + _unzipped.ToString());
                _endCall();
            }, 2, false);
        }
        else
        {
            Debug.Log("无需解压");
            _endCall();
        }
    }
    #endregion

    /// <summary>
    /// 编辑器数值改变监听
    /// </summary>
    public void OnValidate()
	{
		// Runs in the editor when inspector values change. Only a new loginIp resets the dependent
		// fields, so edits made to them at other times are kept.
		if ((int)this.loginIp != this.lastSelectLoginIp)
		{
			int num = (int)this.loginIp;
			// Indices past the end of configConfig fall back to 0, e.g. loginIp 4 gives
			// sdkAppIDType 0 and configFileName config.
			if (num < 0 || num >= this.configConfig.Count)
			{
				num = 0;
			}
			// The same index picks the IMSDK app ID type, so the two enums stay paired by
			// position.
			this.sdkAppIDType = (XXMain.IMSDKAppIDType)num;//默认用选择的值
			this.configFileName = this.configConfig[num];
			this.lastSelectLoginIp = (int)this.loginIp;
		}
	}
}
