/*
 * Bridges Unity game code and native platform code through one static class. JSON command strings
 * go to the Android Java class's static UnityCallAndroid method, Windows gets canned answers, and
 * native messages come back through NativeCallUnity into Lua functions held by XXConst. Phone and
 * storage permission checks return false while asking Android for the permission, and a
 * storage-gated action waits in storagePermissionCallback until a matching completion message
 * arrives. Screenshots run as a coroutine on XXConst.mainMono: CutImage reads the drawn frame and
 * encodes a JPG plus a 150x150 thumbnail. It hands both to a callback that either shares them or
 * saves them to a gallery folder.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;

class XXPlatformMgr
{
    /// <summary>
    /// Receives the full-size JPG bytes first and the 150x150 thumbnail JPG bytes second, as
    /// produced by CutImage.
    /// </summary>
    public delegate void CutImageCallBack(byte[] byt,byte[] thumbData);
    /// <summary>
    /// Filled lazily by GetInstanceJava and reused for every later Android call.
    /// </summary>
    private static AndroidJavaClass androidClass;


    public delegate void DataCallback();
    /// <summary>
    /// Holds at most one pending action; assigning a new one replaces any earlier action that has
    /// not run yet.
    /// </summary>
    private static DataCallback storagePermissionCallback;

    //获取安卓类
    public static AndroidJavaClass GetInstanceJava()
    {
        if (androidClass == null)
        {
            androidClass = new AndroidJavaClass(XXConst.androidPkgName+ ".MainActivity");
        }
        return androidClass;
    }
    /// <summary>
    /// Only cmd "open" is answered locally with "call"; every other command, or one without cmd,
    /// gives "". JObject.Parse throws on text that is not valid JSON.
    /// </summary>
    public static string UnityCallOther(string jsonStr)
    {
        string res = "";
        JObject jsonObject = JObject.Parse(jsonStr);
        if (jsonObject["cmd"] != null && jsonObject["cmd"].ToString() == "open")
        {
           return "call";
        }
        return res;
    }

    //调用Plugin中方法
    public static bool CheckHavePhonePermission()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string jsonStr = "{\"cmd\": \"CheckHavePermission\", \"permission\": \"android.permission.READ_PHONE_STATE\"}";

            // "1" returns true; "0" starts a permission request and still returns false; "-1" or
            // any other reply returns false without a request. Off Android the method returns true
            // at once.
            string res = GetInstanceJava().CallStatic<string>("UnityCallAndroid", jsonStr);

            if (res == "-1")
            {
                return false;
            }
            else if (res == "1")
            {
                return true;
            }
            else if (res == "0")
            {
                ReqPhonePermission();
            }


            return false;

        }
        return true;
    }
    private static void ReqPhonePermission()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Request code 101 comes back as a message such as "RequestPremissionCompleted_101_0",
            // which NativeCallUnity routes to ReqPhonePermissionCallback.
            string jsonStr = "{\"cmd\": \"ReqPremission\", \"permission\": \"android.permission.READ_PHONE_STATE\", \"code\": \"101\"}";

            GetInstanceJava().CallStatic<string>("UnityCallAndroid", jsonStr);
        }
    }

    private static void ReqPhonePermissionCallback(string resultCode)
    {

    }
    public static bool CheckHaveStoragePermission()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string jsonStr = "{\"cmd\": \"CheckHavePermission\", \"permission\": \"android.permission.WRITE_EXTERNAL_STORAGE\"}";

            string res = GetInstanceJava().CallStatic<string>("UnityCallAndroid", jsonStr);

            if (res == "-1")
            {
                return false;
            }
            else if (res == "1")
            {
                return true;
            }
            else if (res == "0")
            {
                ReqStoragePermission();
            }


            return false;

        }
        return true;
    }
    private static void ReqStoragePermission()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Request code 102 is routed back by NativeCallUnity to ReqStoragePermissionCallback.
            string jsonStr = "{\"cmd\": \"ReqPremission\", \"permission\": \"android.permission.WRITE_EXTERNAL_STORAGE\", \"code\": \"102\"}";

            GetInstanceJava().CallStatic<string>("UnityCallAndroid", jsonStr);
        }

    }

    private static void ReqStoragePermissionCallback(string resultCode)
    {
        // Only result "0" runs the pending storage action, once; any other result keeps it for a
        // later grant.
        if (resultCode == "0")
        {
            if (storagePermissionCallback != null)
            {
                // The field is cleared before the call because the pending action is usually
                // CaptureScreenshot, which may park itself again if the check still fails;
                // clearing afterwards would erase that new entry.
                DataCallback _callback = storagePermissionCallback;
                storagePermissionCallback = null;
                _callback();
            }
        }
    }

    public static string UnityCallNative(string jsonStr)
    {
        // A non-empty local answer short-circuits, so "open" never reaches native code. On iPhone
        // the result stays "", and on other platforms it is logged and "" is returned.
        string res = UnityCallOther(jsonStr);
        if (res != "")
        {
            return res;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            res = GetInstanceJava().CallStatic<string>("UnityCallAndroid", jsonStr);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {

        }
        else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            res = UnityCallWindows(jsonStr);
        }
        else
        {
            Debug.Log("OtherPlatform UnityCallNative()" + jsonStr);
        }

        return res;
    }

    public static void Unity_CallNative_ForShare(int scene, sbyte[] mainTexData, sbyte[] thumbData)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Debug.Log("分享到微信场景: " +scene);
            // The int scene and the two sbyte arrays are passed as positional arguments to the
            // Java static UnityCallAndroidWXShare; sbyte matches Java's signed byte.
            GetInstanceJava().CallStatic("UnityCallAndroidWXShare", new object[] { scene, mainTexData, thumbData });
        }
        else
        {
            Debug.Log("OtherPlatform UnityCallNative()");
        }
    }

    //获取调用
    public static void NativeCallUnity(string msg)
    {
        Debug.Log("xx_NativeCallUnity->" + msg);
        // The exact message runs the Lua "RequestPremission" function with "" and then
        // XXConst.InitDeviceID, both only when that function is registered.
        if (msg == "RequestPremissionCompleted")
        {
            if (XXConst.luaFunction.ContainsKey("RequestPremission"))
            {
                XXConst.luaFunction["RequestPremission"].Invoke("");
                XXConst.InitDeviceID();
            }  
        }else if (msg.Contains("RequestPremissionCompleted_"))
        {
            // Expects prefix_code_result, so "RequestPremissionCompleted_102_0" gives temp[1] =
            // "102" and temp[2] = "0".
            string[] temp = msg.Split('_');

            if (temp[1] == "101")
            {
                ReqPhonePermissionCallback(temp[2]);
            }
            if (temp[1] == "102")
            {
                ReqStoragePermissionCallback(temp[2]);
            }
        }
        // Every message, including both permission forms above, is also forwarded to the Lua
        // getValueByKey with the source tag "native".
        XXConst.getValueByKey.Call(msg, "native"); //lua方法 调取成功获取对应key值
    }


    //windows模拟调用

    private static string UnityCallWindows(string jsonStr)
    {

        string res = "";

        JObject jsonObject = JObject.Parse(jsonStr);
        if (jsonObject["cmd"] != null)
        {
            if (jsonObject["cmd"].ToString() == "GetOAID" || jsonObject["cmd"].ToString() == "deviceId")
            {
                // The integer Random.Range excludes its upper bound, so 1 to 1999 is appended and
                // repeated calls usually give different ids.
                res = UnityEngine.SystemInfo.deviceUniqueIdentifier + UnityEngine.Random.Range(1, 2000);
            }
            else if (jsonObject["cmd"].ToString() == "Battery")
            {
                // Other commands leave res as "", the same as an unanswered call.
                res = "100";
            }
            else if (jsonObject["cmd"].ToString() == "GetIMEI")
            {
                res = "10000000000000";
            }
        }
        return res;
    }

    
    //安卓启动函数
    public static void PlatformStartCall()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Each permission not yet granted is requested, in this order, and results are not
            // awaited here.
            string[] permissions = new string[]
            {
              "android.permission.READ_PHONE_STATE", //手机状态
              "android.permission.READ_EXTERNAL_STORAGE",//读写存储
              "android.permission.REQUEST_INSTALL_PACKAGES",//安卓11请求安装
            };
            foreach (var p in permissions)
            {
                if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(p))
                {
                    Debug.Log("xx请求权限-> " + p);
                    UnityEngine.Android.Permission.RequestUserPermission(p);
                }
                else
                {
                    Debug.Log("xx权限已开-> " + p);
                }
            }

        }
    }
    //截图并分享
    public static void ScreenshotToByteAndShare(string screenShotData = "", Action beforeScreenShot = null, Action afterScreenShot = null, CutImageCallBack callBack = null)
    {
        // Android gets the bytes as sbyte through Unity_CallNative_ForShare with scene 0. iOS
        // writes both images to persistentDataPath and sends their paths in a WXShare command.
        // Other platforms do nothing with the result.
        XXConst.mainMono.StartCoroutine(CutImage(screenShotData, beforeScreenShot, afterScreenShot, (byte[] byt,byte[] thumbData) =>
        {
            if (Application.platform == RuntimePlatform.Android)
            {

                sbyte[] mainTexData = new sbyte[byt.Length];
                for (int i = 0; i < byt.Length; i++)
                {
                    // The cast reinterprets each byte's bits, so 200 becomes -56 and 100 stays
                    // 100.
                    mainTexData[i] = (sbyte)byt[i];
                }
                sbyte[] thumbTexData = new sbyte[thumbData.Length];
                for (int i = 0; i < thumbData.Length; i++)
                {
                    thumbTexData[i] = (sbyte)thumbData[i];
                }
                Unity_CallNative_ForShare(0, mainTexData, thumbTexData);
                
            }else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Fixed names, so each share overwrites the files from the previous one.
                string path = Application.persistentDataPath + "/share1.png";
                File.WriteAllBytes(path, byt);   
                string path2 = Application.persistentDataPath + "/share2.png";
                File.WriteAllBytes(path2, thumbData);
                UnityCallNative("{\"cmd\": \"WXShare\" , \"path1\" : \"" + path + "\" , \"path2\" : \"" + path2 + "\"}");

            }

        }));

    }
    //    截屏 传参"name有相同的文件名会覆盖"
    public static void CaptureScreenshot(string name = "", string screenShotData = "", Action beforeScreenShot = null, Action afterScreenShot = null)
    {
        // Without permission, a closure with the same arguments is parked and the method returns.
        // The closure reruns the whole method, permission check included, after a grant.
        if (!CheckHaveStoragePermission()) {
            storagePermissionCallback = (() =>
            {
                CaptureScreenshot(name,screenShotData,beforeScreenShot,afterScreenShot);
            });
            return;
        }

        try
        {
            string _name;
            if (string.IsNullOrEmpty(name))
            {
                // The default name has one-second resolution, so two captures in the same second
                // overwrite each other.
                _name = "Screenshot_" + GetCurTime() + ".png";
            }
            else
            {
                _name = name;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                XXConst.mainMono.StartCoroutine(CutImage(screenShotData, beforeScreenShot, afterScreenShot, (byte[] byt, byte[] thumbData) =>
                {
                    SaveImage(_name, byt);
                }));
            }
            else
            {
                Debug.Log("该平台未实现截图!");
            }
        }
        catch
        {
            Debug.Log("截图失败!");
        }
    }

    //截图方法(可能获取到的图像会有问题 可传参 screenShotData截图范围x y w h)
    private static IEnumerator CutImage(string screenShotData = "", Action beforeScreenShot = null, Action afterScreenShot = null, CutImageCallBack callBack = null)
    {
        float x = 0;
        float y = 0;
        float w = Screen.width;
        float h = Screen.height;
        // screenShotData is "x|y|w|h": "10|20|300|200" gives rect (10,20,300,200), and "10|20"
        // moves the origin but keeps full-screen size. A single value is ignored, and float.Parse
        // throws on non-numeric parts.
        if (!string.IsNullOrEmpty(screenShotData))
        {
            string[] temp = screenShotData.Split('|');
            if (temp.Length > 1)
            {
                x = float.Parse(temp[0]);
                y = float.Parse(temp[1]);
            }
            if (temp.Length > 3)
            {
                w = float.Parse(temp[2]);
                h = float.Parse(temp[3]);
            }
        }
        Rect rect = new Rect(x, y, w, h);
        // Runs before the end-of-frame wait, so any UI change it makes is drawn into the captured
        // frame; afterScreenShot runs only after the pixels are read.
        if (beforeScreenShot != null)
        {
            beforeScreenShot();
        }
        // Width and height are truncated to int; the texture is created with mipmaps.
        Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGB24, true);
        yield return new WaitForEndOfFrame();
        tex.ReadPixels(rect, 0, 0, true);
        // ReadPixels copies from the current render target, so it must run after
        // WaitForEndOfFrame; before that the frame is not fully drawn. The texture has the rect's
        // size, and the rect is written at its origin.
        tex.Apply();
        if (afterScreenShot != null)
        {
            afterScreenShot();
        }
        // Yielding a plain object makes Unity resume on the next frame; the same applies to
        // texScale below.
        yield return tex;
        byte[] byt = tex.EncodeToJPG();
        // Always 150x150 whatever the capture's aspect, so a 300x200 capture is stretched into a
        // square thumbnail.
        Texture2D texScale = Texture2DResize(tex, 150, 150);
        yield return texScale;
        var picData = texScale.EncodeToJPG();
        if (callBack != null)
        {
            callBack(byt, picData);
        }
        // Both textures are destroyed only after the callback has the encoded byte arrays, so the
        // callback never needs the textures themselves.
        UnityEngine.Object.Destroy(tex);
        UnityEngine.Object.Destroy(texScale);
    }

    //根据预期尺寸设置截图的尺寸
    private static Texture2D Texture2DResize(Texture2D source, int newWidth, int newHeight)
    {
        // Changes the source texture's filter mode too; Point sampling takes the nearest pixel
        // instead of blending.
        source.filterMode = FilterMode.Point;
        RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
        rt.filterMode = FilterMode.Point;
        //拷贝纹理
        RenderTexture.active = rt;
        Graphics.Blit(source, rt);
        // Graphics.Blit scaled the source into rt; ReadPixels then copies from the active render
        // target, which is why rt is made active first and reset afterwards.
        Texture2D nTex = new Texture2D(newWidth, newHeight);
        nTex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        nTex.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        return nTex;
    }

    //保存截图
    private static void SaveImage(string name, byte[] byt)
    {
        string dataPath = Application.persistentDataPath;
        DirectoryInfo directory = new DirectoryInfo(dataPath);
        string path = dataPath + "/temp/photo";
        // Asked on every save. On Windows, UnityCallWindows answers "" for this command, so only a
        // native "true" selects the HarmonyOS path.
        string isHarmonyOs = UnityCallNative("{'cmd': 'isHarmonyOs'}");
        Debug.Log("SaveImage  isHarmonyOs: " + isHarmonyOs);
        if (Application.platform == RuntimePlatform.Android)
        {
            // Walks four directories up from persistentDataPath; for the usual Android external
            // files path this reaches the shared storage root, and the image goes under
            // Pictures/capture.
            path = directory.Parent.Parent.Parent.Parent.FullName + "/Pictures/capture";
            if (isHarmonyOs == "true") {
                path = "/mnt/sdcard/DCIM/Camera/";
            }
        }
        Debug.LogFormat("SaveImage path {0}", path);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // An existing file with the same name is overwritten.
        File.WriteAllBytes(path + "/" + name, byt);
        string[] paths = { path + "/" + name };
        if (Application.platform == RuntimePlatform.Android)
        {
            if (isHarmonyOs == "true") {
                SaveImageOnlyHarmonyOs(path + "/" + name);
            } else {
            // The media scanner is given the written file so the gallery picks up the new image.
            ScanFile(paths);
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {

        }
        else
        {
            File.WriteAllBytes(Application.dataPath + "/Screenshot" + name, byt);
        }
    }
    //保存截图 安卓只生效鸿蒙系统
    private static void SaveImageOnlyHarmonyOs(string path) {
        Debug.Log("h鸿蒙->" + path);
        // The native side receives the full file path in a SaveImage_HM command.
        UnityCallNative("{'cmd': \"SaveImage_HM\", \"path\" : \"" + path + "\"}");
    }

    //保存文件
    private static void ScanFile(string[] path)
    {
        using (AndroidJavaClass PlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using AndroidJavaObject jo = PlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            //创建ScanFile类
            using (AndroidJavaObject conn = new AndroidJavaObject("android.media.MediaScannerConnection", jo, null))
            {
                // Passes the activity as context, the path array, and null for both MIME types and
                // completion callback.
                conn.CallStatic("scanFile", new object[] { jo, path, null, null });
            }
        }
    }


    private static string GetCurTime()
    {
        // Uses local time, formatted as yyyyMMddHHmmss.
        return DateTime.Now.ToString("yyyyMMddHHmmss");
    }

}
