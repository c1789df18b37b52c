/*
 * Tests the game's platform jobs against the engine stubs: app and native events reaching Lua,
 * native calls and permission checks per platform, exception reporting, the DD text post,
 * screenshots and sharing, the FPS display and OnValidate. Each test starts the game through the
 * Game base and then reads back what the engine and Lua wrote to the captured console. The Java
 * side is faked by putting a function under a Java method name in AndroidJavaObject.answers; the
 * function gets the call's arguments and returns the answer. Replacing an answer halfway through a
 * test changes what every later call sees.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class GameJobsTests : Game
{
    /// <summary>
    /// Start of the console line logged for a call to the Android activity's UnityCallAndroid; the
    /// call's JSON and a closing parenthesis follow it.
    /// </summary>
    private const string Activity = "Java com.garvovan.ml.MainActivity.UnityCallAndroid(";

    /// <summary>
    /// Keeps only the lines that Lua's print wrote, which carry a "LUA: " prefix, and strips that
    /// prefix and any trailing \r, so "LUA: OnBackground\tenter\r" becomes "OnBackground\tenter".
    /// </summary>
    private string[] LuaLines => Output.Split('\n').Where(l => l.StartsWith("LUA: ")).Select(l => l.Substring(5).TrimEnd('\r')).ToArray();

    /// <summary>
    /// Answers permission-check commands with the given value and every other command with "55".
    /// The tests pass "1" for granted and "0" or "-1" for not granted.
    /// </summary>
    private void AnswerAndroid(string permission)
    {
        AndroidJavaObject.answers["UnityCallAndroid"] = args => ((string)args[0]).Contains("CheckHavePermission") ? permission : "55";
    }

    [Fact]
    public void AppEvents_ReachTheLuaBackgroundHandler()
    {
        StartAccepted();
        Send("send OnApplicationFocus false");
        Send("send OnApplicationPause true");
        Send("send OnApplicationPause false");
        Send("quit");

        // Only the second tab-separated field of each OnBackground line is compared, in the order
        // Lua printed the lines.
        Assert.Equal(new[] { "enter", "back", "enter", "exit" }, LuaLines.Where(l => l.StartsWith("OnBackground")).Select(l => l.Split('\t')[1]));
    }

    [Fact]
    public void NativeMessages_ReachLuaAndResumeTheParkedScreenshot()
    {
        StartAccepted("platform=Android");
        // Answers "device-1" to the device id query and "0" to everything else, so the storage
        // check below fails and the screenshot is held back.
        AndroidJavaObject.answers["UnityCallAndroid"] = args => ((string)args[0]).Contains("deviceId") ? "device-1" : "0";

        Send("send OnJavaCall RequestPremissionCompleted");
        XXPlatformMgr.CaptureScreenshot("parked.png");
        // A failed storage check asks for the permission with code 102.
        Assert.Contains("\"code\": \"102\"", Output);
        AndroidJavaObject.answers["UnityCallAndroid"] = args => "1";
        // With every answer now "1", this completion message must let the held screenshot finish.
        Send("send OnJavaCall RequestPremissionCompleted_102_0");

        Assert.Equal("device-1", XXConst.deviceID);
        Assert.Equal(new[] { "RequestPremission\t", "GetLuaValueByKey\tRequestPremissionCompleted\tnative", "GetLuaValueByKey\tRequestPremissionCompleted_102_0\tnative" }, LuaLines);
        // Persistent is root/a/b/c/d, and pictures go four levels up from it, so they land in
        // root/Pictures/capture.
        Assert.True(File.Exists(root + "/Pictures/capture/parked.png"));
    }

    [Fact]
    public void NativeCalls_AreAnsweredPerPlatform()
    {
        StartAccepted();
        // The platform is still the WindowsPlayer set by Game, so these calls are answered without
        // Java.
        Assert.Equal("call", XXPlatformMgr.UnityCallNative("{\"cmd\": \"open\"}"));
        Assert.StartsWith(SystemInfo.deviceUniqueIdentifier, XXPlatformMgr.UnityCallNative("{\"cmd\": \"GetOAID\"}"));
        Assert.Equal("100", XXPlatformMgr.UnityCallNative("{\"cmd\": \"Battery\"}"));
        Assert.Equal("10000000000000", XXPlatformMgr.UnityCallNative("{\"cmd\": \"GetIMEI\"}"));
        Assert.True(XXPlatformMgr.CheckHavePhonePermission());
        // Quitting between the two starts lets the second start begin anew within the same test.
        Application.Quit();

        StartAccepted("platform=Android");
        AnswerAndroid("0");
        Assert.Equal("55", XXPlatformMgr.UnityCallNative("{\"cmd\": \"Battery\"}"));
        Assert.Contains(Activity + "{\"cmd\": \"Battery\"})", Output);
        Assert.False(XXPlatformMgr.CheckHavePhonePermission());
        Assert.False(XXPlatformMgr.CheckHaveStoragePermission());
        // A refused check asks for the permission: code 101 for the phone permission and 102 for
        // storage.
        Assert.Contains("READ_PHONE_STATE\", \"code\": \"101\"}", Output);
        Assert.Contains("WRITE_EXTERNAL_STORAGE\", \"code\": \"102\"}", Output);
        AnswerAndroid("1");
        Assert.True(XXPlatformMgr.CheckHaveStoragePermission());
        // An answer of "-1" also counts as not granted.
        AnswerAndroid("-1");
        Assert.False(XXPlatformMgr.CheckHavePhonePermission());

        // Only READ_PHONE_STATE is reported as granted, so exactly the other two permissions must
        // be requested, in this order.
        AndroidJavaObject.answers["HasUserAuthorizedPermission"] = args => (string)args[0] == "android.permission.READ_PHONE_STATE";
        XXPlatformMgr.PlatformStartCall();
        Assert.Equal(new[] { "READ_EXTERNAL_STORAGE", "REQUEST_INSTALL_PACKAGES" }, Regex.Matches(Output, @"RequestUserPermission\(android\.permission\.(\w+)\)").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void Exceptions_AfterTheUpdateEndReachBuglyAndLua()
    {
        StartAccepted();
        main.GetComponent<XXMain>().InitSdk();
        // The asserts expect this message, which has one field fewer than the 102_0 one above, to
        // throw IndexOutOfRangeException. That exception must reach both Bugly and the Lua
        // Exception handler.
        Send("send OnJavaCall RequestPremissionCompleted_101");

        Assert.Contains("BuglyAgent.InitWithAppId", Output);
        Assert.Contains("BuglyAgent.ReportException Exception: IndexOutOfRangeException", Output);
        Assert.Contains(LuaLines, l => l.StartsWith("Exception\tIndexOutOfRangeException: "));
    }

    [Fact]
    public void SendToDD_PostsTheTextOnlyWhenOnAndNotOnWindows()
    {
        // Binding to port 0 makes the OS choose a free port; the listener is then stopped so that
        // HttpListener can take the port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Takes only the first request and returns its body, so the result is whatever the first
        // post carried.
        Task<string> received = Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.Close();
            return body;
        });
        StartAccepted();

        XXConst.bSendToDD = true;
        // The platform is still WindowsPlayer, so this post must not be sent even though bSendToDD
        // is on.
        XXMain.SendToDD("windows", url);
        Application.platform = RuntimePlatform.Android;
        XXConst.bSendToDD = false;
        XXMain.SendToDD("off", url);
        // Nothing may arrive within 200 ms from the Windows and the switched-off sends.
        Assert.False(received.Wait(200));
        XXConst.bSendToDD = true;
        XXMain.SendToDD("say \"hi\"", url);

        // The double quotes in the text become single quotes, and the content gets a space on each
        // side inside its JSON string.
        Assert.Equal("{ \"msgtype\": \"text\", \"text\": {\"content\":  \" say 'hi' \"}}", received.Result);
        listener.Stop();
    }

    [Fact]
    public void CaptureScreenshot_IsNamedByThePaddedTimeAndKeepsTheAreaSize()
    {
        StartAccepted("platform=Android");
        AnswerAndroid("1");

        // A local hour of one digit, so that an unpadded time would give a digit less.
        int offset = (29 - DateTime.UtcNow.Hour) % 24 > 14 ? (29 - DateTime.UtcNow.Hour) % 24 - 24 : (29 - DateTime.UtcNow.Hour) % 24;
        // Etc/GMT zone names have the opposite sign, so an offset of +9 is written as Etc/GMT-9.
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset >= 0 ? "-" : "+") + Math.Abs(offset));
        // Clears the cached local zone so that the changed TZ takes effect, both here and after TZ
        // is restored.
        TimeZoneInfo.ClearCachedData();
        // The area is given as x|y|w|h, so this shot must be 100 by 50 pixels.
        XXPlatformMgr.CaptureScreenshot("", "0|0|100|50");
        Environment.SetEnvironmentVariable("TZ", null);
        TimeZoneInfo.ClearCachedData();
        string[] scanned = null;
        // Set after the first capture, so only the scan of full.png is recorded.
        AndroidJavaObject.answers["scanFile"] = args => scanned = (string[])args[1];
        XXPlatformMgr.CaptureScreenshot("full.png");

        // Only the unnamed shot gets a Screenshot_ name: 14 digits of date and time with every
        // field zero-padded.
        string shot = Directory.GetFiles(root + "/Pictures/capture", "Screenshot_*").Single();
        Assert.Matches(@"Screenshot_\d{14}\.png$", shot);
        Assert.StartsWith("P5\n100 50\n", File.ReadAllText(shot));
        Assert.StartsWith("P5\n1280 720\n", File.ReadAllText(root + "/Pictures/capture/full.png"));
        Assert.Equal(new[] { root + "/Pictures/capture/full.png" }, scanned);
    }

    [Fact]
    public void ScreenshotToByteAndShare_HandsThePictureAndThumbnailToTheShare()
    {
        StartAccepted("platform=IPhonePlayer");
        XXPlatformMgr.ScreenshotToByteAndShare();
        Assert.StartsWith("P5\n1280 720\n", File.ReadAllText(Persistent + "/share1.png"));
        Assert.StartsWith("P5\n150 150\n", File.ReadAllText(Persistent + "/share2.png"));

        Application.platform = RuntimePlatform.Android;
        object[] shared = null;
        AndroidJavaObject.answers["UnityCallAndroidWXShare"] = args => shared = args;
        XXPlatformMgr.ScreenshotToByteAndShare("0|0|10|10");
        // 13 is the size of the PGM header "P5\n10 10\n255\n", followed by 10×10 pixel bytes. The
        // 150×150 thumbnail has a 15-byte header followed by 22500 bytes.
        Assert.Equal((0, 13 + 100, 15 + 150 * 150), ((int)shared[0], ((sbyte[])shared[1]).Length, ((sbyte[])shared[2]).Length));
    }

    [Fact]
    public void Fps_IsShownAfterASecondOfFramesInTestPackagesOnly()
    {
        StartAccepted("pkgType=" + XXMain.PkgType.正式);
        // A release package must print no FPS line after 65 frames.
        Send("frames 65");
        Assert.DoesNotMatch(@"(?m)^\d+\.\d\d$", Output);
        Application.Quit();

        StartAccepted("pkgType=" + XXMain.PkgType.测试);
        Send("frames 65");
        // A test package must print one number from 50 to 69.99 with two decimals.
        Assert.Matches(@"(?m)^(5\d|6\d)\.\d\d$", Output);
    }

    [Fact]
    public void OnValidate_FollowsTheServerOncePerChange()
    {
        // The component is made without Host.Start, as in the editor; OnValidate is sent by name.
        XXMain xxMain = new GameObject("Editor").AddComponent<XXMain>();
        xxMain.loginIp = XXMain.LoginServer.新石器正式服;
        xxMain.gameObject.SendMessage("OnValidate");
        Assert.Equal((XXMain.IMSDKAppIDType.正式服_1400677087, "config_belriren"), (xxMain.sdkAppIDType, xxMain.configFileName));

        xxMain.configFileName = "mine";
        // The server has not changed, so the hand-set config name stays.
        xxMain.gameObject.SendMessage("OnValidate");
        Assert.Equal("mine", xxMain.configFileName);

        // Changing the server again overwrites both the SDK app id and the config name.
        xxMain.loginIp = XXMain.LoginServer.方敏;
        xxMain.gameObject.SendMessage("OnValidate");
        Assert.Equal((XXMain.IMSDKAppIDType.测试服_1400590671, "config"), (xxMain.sdkAppIDType, xxMain.configFileName));
    }
}
