using System.Collections.Generic;
using System.IO;
using System.Text;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// This runs the update before the game starts: the agreement check, the config download and the
/// download of the files in XXConst.downloadBeforeStart.
/// </summary>
public class XXUpdateView
{
    private static XXMain main;

    public static void Start(XXMain _main)
    {
        main = _main;
        UIPackage.AddPackage("BeforeLoading");
        // The agreement window goes on to StartDownloadConfig when it is confirmed.
        if (!XXAgreementView.CheckAgreement())
        {
            XXAgreementView.ShowUI();
            return;
        }
        StartDownloadConfig();
    }

    public static void StartDownloadConfig()
    {
        if (XXConst.isLocal)
        {
            main.XXMain_LoadFont();
            main.XXMain_UpdateEnd();
            return;
        }
        string url = XXConst.resRootUrl + main.configFileName + ".json";
        XXDownload.DownloadFile(url, "", delegate (XXDownload.XXDownEnum result, byte[] _data) {
            if (result == XXDownload.XXDownEnum.error)
            {
                Debug.Log("配置下载失败! " + url);
                return;
            }
            XXConst.configInfoDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(_data));
            DownloadBeforeStart(0);
        }, 5, true);
    }

    /// <summary>
    /// Fetches the files from index on that are missing or whose md5 differs from the config's.
    /// </summary>
    private static void DownloadBeforeStart(int index)
    {
        if (index >= XXConst.downloadBeforeStart.Count)
        {
            main.XXMain_LoadFont();
            main.XXMain_UpdateEnd();
            return;
        }
        string fileName = XXConst.downloadBeforeStart[index];
        string path = XXPath.resourcePath + fileName;
        if (File.Exists(path) && XXUtil.Md5ByFile(path) == XXUtil.GetInfoByKey(fileName))
        {
            DownloadBeforeStart(index + 1);
            return;
        }
        XXDownload.DownloadFile(XXConst.resRootUrl + fileName, path, delegate (XXDownload.XXDownEnum result, byte[] _data) {
            Debug.Log("下载 " + fileName + " " + result);
            DownloadBeforeStart(index + 1);
        }, 30, false);
    }
}
