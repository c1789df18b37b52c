using System.IO;
using UnityEngine;

/// <summary>
/// This holds the folders of the downloaded resources and of the streaming assets.
/// </summary>
public class XXPath
{
    //下载和解压的资源
    public static string resourcePath;

    //res.zip所在的目录
    public static string streamPath;

    public static void Init()
    {
        resourcePath = Application.persistentDataPath + "/res/";
        streamPath = Application.streamingAssetsPath + "/";
        Directory.CreateDirectory(resourcePath);
    }
}
