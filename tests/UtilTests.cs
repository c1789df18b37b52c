/*
 * Tests the utility code: downloads, Lua lookup, the UI loader, socket closing on quit, time
 * stamps, hashes, URL decoding, config values and zip extraction. Some tests start the game first;
 * others set the XXConst fields they need themselves. XXConst.isLocal and gameType decide how UI
 * URLs map to folders, and several tests switch isLocal partway through to compare both modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FairyGUI;
using UnityEngine;
using Xunit;

public class UtilTests : Game
{
    [Fact]
    public void DownloadFile_ReadsAPathAndSavesItOrReportsAMissingFile()
    {
        StartAccepted();
        Write(root + "/in.txt", Encoding.UTF8.GetBytes("data"));
        var results = new List<(XXDownload.XXDownEnum, byte[])>();

        // A plain path is read from disk and saved to the second path. The callback gets the
        // result and the bytes.
        XXDownload.DownloadFile(root + "/in.txt", root + "/saved.txt", (result, data) => results.Add((result, data)), 5, false);
        XXDownload.DownloadFile(root + "/missing.txt", "", (result, data) => results.Add((result, data)), 5, false);

        Assert.Equal((XXDownload.XXDownEnum.success, "data"), (results[0].Item1, Encoding.UTF8.GetString(results[0].Item2)));
        Assert.Equal("data", File.ReadAllText(root + "/saved.txt"));
        // A missing file gives error with null data.
        Assert.Equal((XXDownload.XXDownEnum.error, null), results[1]);
    }

    [Fact]
    public void GetLua_ReadsTheBundleWhenLoadedElseTheLuaFolder()
    {
        StartAccepted();
        Assert.Equal(File.ReadAllBytes(root + "/Assets/Lua/GameMain.lua"), XXConst.GetLua("GameMain"));
        // With no bundle loaded, names are read from Assets/Lua/<name>.lua, and a missing one
        // gives null.
        Assert.Null(XXConst.GetLua("missing"));

        // Once a bundle is loaded, names are looked up as lua/<name>.lua inside it, and the Lua
        // folder is no longer used.
        XXConst.luaAB = AssetBundle.LoadFromMemory(Zip("lua/util.lua", "return 1"));
        Assert.Equal("return 1", Encoding.UTF8.GetString(XXConst.GetLua("util")));
        Assert.Null(XXConst.GetLua("GameMain"));
    }

    [Fact]
    public void ViewLoader_ShowsTheTextureOfItsBundleOrOfResourcesInLocalMode()
    {
        File.WriteAllText(root + "/Assets/Resources/Test.xml", "<package name='Test'><component name='View'><loader name='icon' url='ui://Common/icon' /></component></package>");
        Write(Persistent + "/res/ui:@@common@icon.unity3d", Zip("icon.png", ""));
        StartAccepted("loadType=Remote", "resourceIP=file://" + root + "/none/");
        UIPackage.AddPackage("Test");

        GLoader loader = (GLoader)UIPackage.CreateObject("Test", "View").asCom.GetChild("icon");
        Assert.IsType<XXGLoader>(loader);
        Assert.Equal("icon", loader.texture.nativeTexture.name);
        loader.url = "ui://Common/other";
        // No bundle exists for "other", so the texture is null.
        Assert.Null(loader.texture);

        // In local mode, Common maps to Common_SQ and the texture is read from Resources.
        XXConst.isLocal = true;
        Write(root + "/Assets/Resources/Common_SQ/other.png", new byte[0]);
        loader.url = "ui://Common/other";
        Assert.Equal("other", loader.texture.nativeTexture.name);
    }

    [Fact]
    public void MainOnDestroy_ClosesTheSocket()
    {
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(server.LocalEndpoint);
        Socket peer = server.AcceptSocket();
        // The timeout keeps Receive from blocking forever if the socket is not closed.
        peer.ReceiveTimeout = 5000;
        StartAccepted();
        XXSocketHelper.SktHelp_Instance.socket = socket;

        Application.Quit();

        // Receive returns 0 once the other end has closed the connection.
        Assert.Equal(0, peer.Receive(new byte[1]));
        Assert.Null(XXSocketHelper.SktHelp_Instance.socket);
        server.Stop();
    }

    [Fact]
    public void TimeStamps_TruncateToTheCurrentSecond()
    {
        // Waits until the current second is 600–900 ms old: rounding would give the next second,
        // and 100 ms remain before the second changes.
        while (DateTime.UtcNow.Millisecond < 600 || DateTime.UtcNow.Millisecond > 900)
            Thread.Sleep(10);
        Assert.Equal(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), XXUtil.XX_Util_GetTimeStamp());
        // The game's time stamp is taken first, so the difference must lie between -50 and 0 ms.
        Assert.InRange(XXUtil.GetTimeStampMS() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -50, 0);
    }

    [Fact]
    public void Hashes_OfTextAndFileAndTheSortedKeyString()
    {
        Write(root + "/abc.txt", Encoding.UTF8.GetBytes("abc"));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", XXUtil.XXUtil_md5("abc"));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", XXUtil.Md5ByFile(root + "/abc.txt"));
        // Keys are sorted, the empty value is skipped, and pairs are joined as key=value with no
        // separator.
        Assert.Equal("a=1b=2", XXUtil.DictionaryRankByKey(new Dictionary<string, string> { ["b"] = "2", ["c"] = "", ["a"] = "1" }));
    }

    [Fact]
    public void Urls_AreDecodedWithTheSQFolderInLocalModeOnly()
    {
        XXConst.gameType = (int)XXMain.GameType.石器;
        XXConst.isLocal = false;
        XXUrl url = XXUtil.DecodeUrl("ui://UI/Bag/icon");
        // The bundle name lowercases the path, turns each "/" into "@", and adds .unity3d.
        Assert.Equal(("ui://UI/Bag/icon", "UI/Bag", "icon", "ui:@@ui@bag@icon.unity3d"), (url.originUrl, url.pkgPath, url.pkgName, url.abName));
        Assert.Equal("UI/Bag", XXUtil.GetPkgPathByUrl("ui://UI/Bag/icon"));
        Assert.Equal("UI/x", XXUtil.GetSpecialPath("UI/x"));
        Assert.Null(XXUtil.DecodeUrl("ui://icon").pkgName);
        Assert.Null(XXUtil.DecodeUrl("xx:icon").pkgName);
        Assert.Equal("", XXUtil.GetPkgPathByUrl(""));

        XXConst.isLocal = true;
        url = XXUtil.DecodeUrl("ui://Common/icon");
        // In local mode, a 石器 game appends _SQ to the first folder, both in the path and in
        // originUrl; a folder that already ends in _SQ is kept as it is.
        Assert.Equal(("ui://Common_SQ/icon", "Common_SQ"), (url.originUrl, url.pkgPath));
        Assert.Equal("Common_SQ", XXUtil.DecodeUrl("ui://Common_SQ/icon").pkgPath);
        Assert.Equal("UI_SQ/x", XXUtil.GetSpecialPath("UI/x"));
        Assert.Equal("UI_SQ/x", XXUtil.GetSpecialPath("UI_SQ/x"));
    }

    [Fact]
    public void ConfigValuesAndTimeScale()
    {
        XXConst.configInfoDic = null;
        // A null dictionary gives "" instead of throwing; a missing key also gives "".
        Assert.Equal("", XXUtil.GetInfoByKey("a"));
        XXConst.configInfoDic = new Dictionary<string, string> { ["a"] = "1" };
        Assert.Equal(("1", ""), (XXUtil.GetInfoByKey("a"), XXUtil.GetInfoByKey("b")));
        XXUtil.SetTimeScale(2);
        Assert.Equal(2, Time.timeScale);
    }

    [Fact]
    public void UnzipFiles_SkipsEntriesLeavingTheFolderAndExtractsTheRest()
    {
        // The ../ entry would land outside out and is skipped; the directory entry and the two
        // files are extracted.
        Assert.True(XXUtil.UnzipFiles(Zip("../evil.txt", "x", "dir/", "", "dir/ok.txt", "ok", "sub/in.txt", "in"), root + "/out"));
        Assert.Equal(("ok", "in"), (File.ReadAllText(root + "/out/dir/ok.txt"), File.ReadAllText(root + "/out/sub/in.txt")));
        Assert.False(File.Exists(root + "/evil.txt"));
        Assert.False(XXUtil.UnzipFiles(null, root + "/out"));
        // Null input or bytes that are not a zip give false.
        Assert.False(XXUtil.UnzipFiles(new byte[] { 1, 2 }, root + "/out"));
    }
}
