using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System;
using ICSharpCode.SharpZipLib.Zip;

public class XXUtil
{
    /// <summary>
    /// TimeStamp,获得时间戳
    /// </summary>
    public static long XX_Util_GetTimeStamp()
    {
        // Whole seconds since the Unix epoch in UTC; the cast drops the fraction.
        System.TimeSpan ts = DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return (long)ts.TotalSeconds;       //1447205238

    }

    /// <summary>
    /// 精确到毫秒的时间戳
    /// </summary>
    /// <returns></returns>
    public static long GetTimeStampMS()
    {
        DateTime nowTime = DateTime.Now.ToUniversalTime();
        // Tick difference from the epoch divided by 10,000 ticks per millisecond, truncated.
        return (nowTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
    }

    /// <summary>
    /// 控制台输出字典数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="T1"></typeparam>
    /// <param name="ieable"></param>
    public static void PrintDic<T, T1>(Dictionary<T, T1> ieable, bool onlyValue = false)
    {
        UnityEngine.Debug.Log("print Dictionary------------");
        foreach (var item in ieable)
        {
            // onlyValue leaves the keys out of the log lines.
            if (onlyValue)
            {
                UnityEngine.Debug.Log(" value:" + item.Value.ToString());
            }
            else
            {
                UnityEngine.Debug.Log("key:" + item.Key.ToString() + " value:" + item.Value.ToString());
            }
        }
    }

    /// <summary>
    /// 控制台输出列表数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="_list"></param>
    public static void PrintList<T>(List<T> _list)
    {
        UnityEngine.Debug.Log("print List------------");
        for (int i = 0; i < _list.Count; i++)
        {
            UnityEngine.Debug.Log(_list[i].ToString());
        }
    }

    /// <summary>
    /// 输出AB包路径内容
    /// </summary>
    /// <param name="ab"></param>
    public static void PrintABNameList(AssetBundle ab)
    {
        UnityEngine.Debug.Log("print List------------");
        // Logs every asset path in the bundle, one per line.
        var assetNames = ab.GetAllAssetNames();

        foreach (var name in assetNames)
        {
            UnityEngine.Debug.Log(name);
        }
    }

    /// <summary>
    /// Url解析
    /// </summary>
    /// <param name="url">Url类型如ui://a/b</param>
    /// <returns></returns>
    public static XXUrl DecodeUrl(string url)
    {
        XXUrl xxUrl = new XXUrl();
        if (!CheckUrl(url))
        {
            return xxUrl;
        }

        string _u = url.Replace("ui://", "");
        int lastIndex = _u.LastIndexOf("/");

        xxUrl.originUrl = url;
        xxUrl.pkgPath = _u.Substring(0, lastIndex);
        xxUrl.pkgName = _u.Substring(lastIndex + 1);

        xxUrl.abName = url.Replace("/", "@").ToLower() + ".unity3d";
        //本地特殊路径(单机SQ临时使用，如果没需要可以清理掉，检测不存在就不会生效)
        if (XXConst.isLocal && XXConst.gameType == (int)XXMain.GameType.石器 && xxUrl.pkgPath.IndexOf("_SQ") == -1)
        {
            xxUrl.originUrl = xxUrl.originUrl.Insert(xxUrl.originUrl.LastIndexOf("/"), "_SQ");
            xxUrl.pkgPath += "_SQ";
        }
        return xxUrl;
    }

    /// <summary>
    /// Url检测
    /// </summary>
    /// <param name="_url"></param>
    /// <returns></returns>
    private static bool CheckUrl(string _url)
    {
        if (_url == null || _url == string.Empty)
        {
            return false;
        }
        if (_url.StartsWith("xx:"))
        {
            return false;
        }
        if (_url.LastIndexOf('/') == -1)
        {
            return false;
        }
        if (_url.LastIndexOf('/') == 4 && _url.StartsWith("ui://"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 返回不包含包名的路径
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string GetPkgPathByUrl(string url)
    {
        // Gives the same value as DecodeUrl's pkgPath but without the _SQ rewrite, and an empty
        // string for rejected URLs.
        if (!CheckUrl(url))
        {
            return "";
        }
        string _u = url.Replace("ui://", "");
        return _u.Substring(0, _u.LastIndexOf("/"));
    }

    /// <summary>
    /// 文件MD5值
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    public static string Md5ByFile(string file)
    {
        using FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
        // Lowercase hex of the file's MD5, two digits per byte, so 32 characters.
        byte[] _md5Byte = new MD5CryptoServiceProvider().ComputeHash(fileStream);
        fileStream.Close();
        StringBuilder str = new StringBuilder();
        for (int i = 0; i < _md5Byte.Length; i++)
        {
            str.Append(_md5Byte[i].ToString("x2"));
        }
        return str.ToString();
    }

    /// <summary>
    /// md5加密      
    /// </summary>
    /// <param name="source">待加密字符串</param>   
    public static string XXUtil_md5(string source)
    {

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] data = Encoding.UTF8.GetBytes(source);//将字符编码为一个字节序列   
        byte[] md5Data = md5.ComputeHash(data, 0, data.Length);//计算data字节数组的哈希值   
        md5.Clear();
        string destString = "";
        for (int i = 0; i < md5Data.Length; i++)
        {
            // Each byte is written in base 16 and padded to two digits, so the 16-byte hash gives
            // 32 lowercase characters.
            destString += System.Convert.ToString(md5Data[i], 16).PadLeft(2, '0');
        }
        destString = destString.PadLeft(32, '0');

        return destString;
    }

    /// <summary>
    /// 字典根据key从小到大排序拼接字符串
    /// </summary>
    public static string DictionaryRankByKey(Dictionary<string, string> dic)
    {
        //拼接字符串
        StringBuilder str = new StringBuilder();
        // Entries are sorted by key with the default string comparer and joined with no
        // separators. Empty or null values are left out, so {b:2, a:1, c:''} gives a=1b=2.
        foreach (var items in (from objDic in dic orderby objDic.Key ascending select objDic).ToDictionary
           (pair => pair.Key, pair => pair.Value))
        {
            if (!string.IsNullOrEmpty(items.Value))
            {
                str.Append(items.Key + "=" + items.Value);
            }
        }
        return str.ToString();
    }

    /// <summary>
    /// 设置游戏速度
    /// </summary>
    /// <param name="scale"></param>
    public static void SetTimeScale(int scale)
    {
        // Only whole-number speeds fit the int parameter; 0 pauses scaled time.
        UnityEngine.Time.timeScale = scale;
    }

    /// <summary>
    /// 获取服务器信息
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetInfoByKey(string key)
    {
        // Returns an empty string both when the dictionary is not loaded and when the key is
        // absent, so callers can't tell the two cases apart.
        if (XXConst.configInfoDic == null)
        {
            return "";
        }
        else
        {
            if (XXConst.configInfoDic.ContainsKey(key))
            {
                return XXConst.configInfoDic[key];
            }
            else
            {
                return "";
            }
        }
    }
    /// <summary>
    /// 获取独立包特殊路径
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string GetSpecialPath(string path)
    {
        // In Local mode for 石器, the segment before the first slash gets _SQ appended unless it
        // already contains _SQ: Main/icon.png becomes Main_SQ/icon.png.
        if (XXConst.isLocal && XXConst.gameType == (int)XXMain.GameType.石器)
        {
            string _packName = path.Substring(0, path.IndexOf("/"));
            if (_packName.IndexOf("_SQ") == -1)
            {
                return _packName + "_SQ" + path.Substring(_packName.Length);
            }
            else
            {
                return path;
            }
        }
        else
        {
            return path;
        }
    }

    #region 解压缩
    /// <summary>
    /// 解压缩指定文件
    /// </summary>
    /// <param name="_fileBytes">压缩包数据</param>
    /// <param name="_outputPath">输出文件夹</param>
    /// <returns></returns>
    public static bool UnzipFiles(byte[] _fileBytes, string _outputPath)
    {
        // The bytes are wrapped in a MemoryStream; any exception raised while reading the archive
        // is logged and reported as false.
        if (_fileBytes == null || string.IsNullOrEmpty(_outputPath))
        {
            Debug.Log("path error: _fileBytes");
            return false;
        }

        try
        {
            MemoryStream _st = new MemoryStream(_fileBytes);
            return UnzipFile(_st, _outputPath);
        }
        catch(Exception e)
        {
            Debug.Log("[ZipUtility.UnzipFile]: " + e.ToString());
            return false;
        }
    }
    private static bool UnzipFile(Stream _inputStream, string _outputPath, string _password = null)
    {
        if (_inputStream == null || string.IsNullOrEmpty(_outputPath))
        {
            return false;
        }

        if (!Directory.Exists(_outputPath))
        {
            Directory.CreateDirectory(_outputPath);
        }

        string _rootPath = Path.GetFullPath(_outputPath);
        // A trailing separator is added so the prefix test can't accept a sibling folder, such as
        // res2 next to res.
        if (!_rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !_rootPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            _rootPath += Path.DirectorySeparatorChar;
        }

        ZipEntry _entry = null;
        using (ZipInputStream _unzipStream = new ZipInputStream(_inputStream))
        {
            // A password is set only when one is given, and UnzipFiles never passes one.
            if (!string.IsNullOrEmpty(_password))
            {
                _unzipStream.Password = _password;
            }

            while ((_entry = _unzipStream.GetNextEntry()) != null)
            {
                if (!string.IsNullOrEmpty(_entry.Name))
                {
                    // Entries whose resolved path falls outside the output folder, for example
                    // ../x, are logged and skipped rather than written.
                    string _filePath = Path.GetFullPath(Path.Combine(_outputPath, _entry.Name));
                    if (!_filePath.StartsWith(_rootPath, StringComparison.Ordinal))
                    {
                        UnityEngine.Debug.LogError("[ZipUtility.UnzipFile]: skip entry " + _entry.Name);
                        continue;
                    }

                    if (_entry.IsDirectory)
                    {
                        Directory.CreateDirectory(_filePath);
                    }
                    else
                    {
                        try
                        {
                            // Parent folders are created for each file, so archives without
                            // directory entries still extract.
                            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                            using (FileStream _fs = File.Create(_filePath))
                            {
                                // Copies the entry in 1024-byte chunks until Read returns 0.
                                byte[] _readByteBuffer = new byte[1024];
                                while (true)
                                {
                                    int _readByteLength = _unzipStream.Read(_readByteBuffer, 0, _readByteBuffer.Length);
                                    if (_readByteLength <= 0)
                                    {
                                        break;
                                    }
                                    _fs.Write(_readByteBuffer, 0, _readByteLength);
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            UnityEngine.Debug.LogError("[ZipUtility.UnzipFile]: " + e.ToString());
                            // A write error stops the whole extraction with false, and files
                            // already written stay on disk.
                            return false;
                        }
                    }
                }
            }
        }

        // true means each entry was either written or skipped as lying outside the folder.
        return true;
    }
    #endregion
}
