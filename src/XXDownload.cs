using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This downloads http(s) URLs, file:// URLs and plain paths on XXConst.mainMono.
/// </summary>
public class XXDownload
{
    public enum XXDownEnum
    {
        success,
        error
    }

    /// <summary>
    /// A non-empty savePath also gets the bytes written. timeout is in seconds. noCache adds a
    /// time-stamp query, so that a CDN's cache does not answer with old text.
    /// </summary>
    public static void DownloadFile(string url, string savePath, Action<XXDownEnum, byte[]> callback, int timeout, bool noCache)
    {
        if (noCache)
        {
            url += (url.Contains("?") ? "&t=" : "?t=") + XXUtil.XX_Util_GetTimeStamp();
        }
        XXConst.mainMono.StartCoroutine(Download(url, savePath, callback, timeout));
    }

    private static IEnumerator Download(string url, string savePath, Action<XXDownEnum, byte[]> callback, int timeout)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.timeout = timeout;
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("下载失败: " + url + " " + request.error);
                callback(XXDownEnum.error, null);
                yield break;
            }
            byte[] data = request.downloadHandler.data;
            if (!string.IsNullOrEmpty(savePath))
            {
                File.WriteAllBytes(savePath, data);
            }
            callback(XXDownEnum.success, data);
        }
    }
}
