using System.Collections.Generic;
using System.IO;
using System.Linq;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class StartTests : Game
{
    [Fact]
    public void Start_SetsConstFromFieldsScalesUiAndExtractsResZipOnce()
    {
        // res.zip holds two entries; extra.txt is used to see whether a later start extracts the
        // zip again.
        Write(root + "/Assets/StreamingAssets/res.zip", Zip("font.unity3d", "f", "extra.txt", "x"));

        // The CDN folder does not exist, so the config download fails and the error is logged.
        StartAccepted("loadType=Remote", "loginIp=" + XXMain.LoginServer.李威, "AppId=app1", "AgreementName=agree", "width=2560", "height=1080", "resourceIP=file://" + root + "/none/");

        // The 李威 server gives this address and port. The package name stays empty while the
        // platform is Windows.
        Assert.Equal(("app1", "192.168.0.11", "20000", "agree", ""), (XXConst.appId, XXConst.loginIp, XXConst.loginPort, XXConst.AgreementName, XXConst.androidPkgName));
        // 1080 / 720 = 1.5, and the UI width is 2560 / 1.5 ≈ 1706.667, compared to three decimals.
        Assert.Equal(2560 / 1.5f, GRoot.inst.width, 3);
        Assert.True(File.Exists(XXPath.resourcePath + "extra.txt"));
        Assert.Contains("配置下载失败! file://" + root + "/none/config.json", Output);
        // No SoundManager is added when the config download has failed.
        Assert.Null(GameObject.Find("GameManager").GetComponent<SoundManager>());

        Application.Quit();
        File.Delete(XXPath.resourcePath + "extra.txt");
        StartAccepted("loadType=Remote", "platform=Android");
        // The deleted file is not brought back, so res.zip is extracted only once.
        Assert.False(File.Exists(XXPath.resourcePath + "extra.txt"));
        Assert.Equal("com.garvovan.ml", XXConst.androidPkgName);

        Application.Quit();
        Directory.Delete(XXPath.resourcePath, true);
        StartAccepted();
        // After the resource folder is removed, a start in local mode does not extract the zip
        // either.
        Assert.False(File.Exists(XXPath.resourcePath + "font.unity3d"));
    }

    [Fact]
    public void AgreementWindow_SwitchesPagesFetchesTextsAndIsConfirmedOnce()
    {
        // http URLs are now read from root/web/HOST/PATH, so these files stand for the agreement
        // server's texts.
        UnityWebRequest.webFolder = root + "/web";
        foreach (string text in new[] { "ProtectGuide", "fuwuxieyi", "yinsixieyi" })
            Write(root + "/web/agreement-cdn.example/agreement/default_" + text + ".txt", System.Text.Encoding.UTF8.GetBytes(text + " text"));

        // Without acceptStart set, the agreement window is shown first.
        Start();
        GComponent window = GRoot.inst.GetChild("AgreementWindow").asCom;
        Controller c1 = window.GetController("c1");
        GTextField info = window.GetChild("info").asCom.GetChild("title").asTextField;
        Assert.Equal("ProtectGuide text", window.GetChild("tip").asCom.GetChild("title").asTextField.text);
        // The controller page is 2 after btn_sure, 1 when a link shows a text in info, and 0 after
        // close.
        Send("click btn_sure");
        Assert.Equal(2, c1.selectedIndex);
        Send("link title 1");
        Assert.Equal((1, "fuwuxieyi text"), (c1.selectedIndex, info.text));
        Send("click close");
        Assert.Equal(0, c1.selectedIndex);
        Send("link title 2");
        Assert.Equal((1, "yinsixieyi text"), (c1.selectedIndex, info.text));

        // Confirming closes the window and lets the start go on to add its managers.
        Send("click btn_confirm");
        Assert.Empty(GRoot.inst.children);
        Assert.NotNull(GameObject.Find("GameManager").GetComponent<SoundManager>());

        Application.Quit();
        // The acceptance is remembered, so the second start shows no window.
        Start();
        Assert.Empty(GRoot.inst.children);

        Application.Quit();
        File.Delete(root + "/web/agreement-cdn.example/agreement/default_ProtectGuide.txt");
        // Another persistent folder brings the window back; with its first text missing, it must
        // still open without exceptions.
        Start("persistentDataPath=" + root + "/other");
        Assert.DoesNotContain("Exception", Output);
        Send("click btn_back");
        Assert.Null(GameObject.Find("Main"));
    }

    [Fact]
    public void RemoteUpdate_FetchesMissingAndChangedFilesAndRunsTheLuaBundle()
    {
        string cdn = root + "/cdn/";
        byte[] font = Zip("fonts/MyFont.ttf", "");
        Write(cdn + "font.unity3d", font);
        Write(cdn + "proto.unity3d", Zip("server.pb", ""));
        byte[] lua = Zip("GameMain.lua", "function GetLuaValueByKey() end print('bundle', require('util').name)", "util.lua", "return { name = 'util' }");
        Write(cdn + "lua.unity3d", lua);
        byte[] keptProto = Zip("kept.pb", "");
        Write(Persistent + "/res/proto.unity3d", keptProto);
        Write(Persistent + "/res/lua.unity3d", Zip("GameMain.lua", "old"));
        // The proto hash matches the stored proto, so that file is kept. The lua hash matches the
        // CDN file, which differs from the stored "old" one, so it is fetched. The font has no
        // entry and no local copy, so it is fetched too.
        File.WriteAllText(cdn + "config.json", JsonConvert.SerializeObject(new Dictionary<string, string> {
            ["default_font"] = "MyFont", ["proto.unity3d"] = XXUtil.Md5ByFile(Persistent + "/res/proto.unity3d"), ["lua.unity3d"] = XXUtil.Md5ByFile(cdn + "lua.unity3d") }));

        StartAccepted("loadType=Remote", "resourceIP=file://" + cdn);

        Assert.Equal("MyFont", XXConst.configInfoDic["default_font"]);
        Assert.Equal(font, File.ReadAllBytes(XXPath.resourcePath + "font.unity3d"));
        Assert.Equal(keptProto, File.ReadAllBytes(XXPath.resourcePath + "proto.unity3d"));
        Assert.Equal(lua, File.ReadAllBytes(XXPath.resourcePath + "lua.unity3d"));
        Assert.NotNull(FontManager.GetFont("MyFont"));
        Assert.Equal("MyFont", UIConfig.defaultFont);
        // The stored proto bundle is loaded, not the one on the CDN.
        Assert.Equal("kept.pb", XXConst.protoAB.GetAllAssetNames().Single());
        Assert.NotNull(XXConst.luaAB);
        // GameMain in the fetched bundle reaches util through require.
        Assert.Contains("LUA: bundle\tutil", Output);

        Application.Quit();
        File.Delete(cdn + "font.unity3d");
        // With the font missing both on the CDN and locally, the default font falls back to simhei
        // without an exception.
        File.Delete(XXPath.resourcePath + "font.unity3d");
        StartAccepted("loadType=Remote", "resourceIP=file://" + cdn);
        Assert.Equal("simhei", UIConfig.defaultFont);
        Assert.DoesNotContain("Exception", Output);
    }

    [Fact]
    public void LocalUpdateEnd_RegistersResourceFontsAddsManagersAndReadsLuaGlobals()
    {
        StartAccepted();

        Assert.Equal("simhei", ((DynamicFont)FontManager.GetFont("simhei")).nativeFont.name);
        Assert.Equal("simhei", UIConfig.defaultFont);
        GameObject manager = GameObject.Find("GameManager");
        Assert.NotNull(manager.GetComponent<SoundManager>());
        Assert.NotNull(manager.GetComponent<HttpManager>());
        Assert.Null(XXConst.protoAB);
        Assert.NotNull(XXConst.chatLF);
        Assert.NotNull(XXConst.callLuaFunc);
        Assert.NotNull(XXConst.getValueByKey);
        // Exactly these three Lua functions must be registered.
        Assert.Equal(new[] { "Exception", "OnBackground", "RequestPremission" }, XXConst.luaFunction.Keys.OrderBy(k => k));
    }
}
