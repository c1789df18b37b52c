using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FairyGUI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// Each test gets a fresh folder with a copy of Assets, starts the game through the example host
/// and quits it at the end. The console, where the engine logs, is kept in Output.
/// </summary>
[Collection("Engine")]
public abstract class Game : IDisposable
{
    protected readonly string root = Directory.CreateTempSubdirectory("xx").FullName;
    private readonly TextWriter stdout = Console.Out;
    private readonly StringWriter console = new StringWriter();
    protected GameObject main;

    protected Game()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets"), "*", SearchOption.AllDirectories))
        {
            string copy = root + "/Assets/" + Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Assets"), file);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Application.platform = RuntimePlatform.WindowsPlayer;
        Application.persistentDataPath = Persistent;
        Screen.width = 1280;
        Screen.height = 720;
        AndroidJavaObject.answers.Clear();
        UnityWebRequest.webFolder = null;
        XXConst.luaAB = XXConst.protoAB = null;
        Console.SetOut(console);
    }

    /// <summary>Four levels deep, as on a phone, where pictures go four levels up.</summary>
    protected string Persistent => root + "/a/b/c/d";

    protected string Output => console.ToString();

    /// <summary>Starts the game with the agreement accepted before, as on a later start.</summary>
    protected GameObject StartAccepted(params string[] args)
    {
        PlayerPrefs.SetInt("acceptStart", 1);
        return Start(args);
    }

    protected GameObject Start(params string[] args)
    {
        GRoot.inst.SetContentScaleFactor(1);
        GRoot.inst.children.Clear();
        return main = Host.Start(new[] { "dataPath=" + root + "/Assets", "persistentDataPath=" + Persistent }.Concat(args).ToArray());
    }

    protected void Send(string line)
    {
        Host.Handle(main, line);
    }

    protected static byte[] Zip(params string[] namesAndTexts)
    {
        MemoryStream data = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(data, ZipArchiveMode.Create))
        {
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
                    writer.Write(namesAndTexts[i + 1]);
            }
        }
        return data.ToArray();
    }

    protected static void Write(string path, byte[] data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    public void Dispose()
    {
        Application.Quit();
        Console.SetOut(stdout);
        Directory.Delete(root, true);
    }
}
