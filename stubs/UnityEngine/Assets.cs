// Stand-in for the Unity engine's assets: Resources read from files under dataPath/Resources, an
// AssetBundle is a zip archive whose entries are its assets, textures keep sizes only, and
// PlayerPrefs are kept in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Font : Object
    {
        /// <summary>The family names; a font file stands for the family named after it.</summary>
        public string[] fontNames;

        public Font(string name)
        {
            this.name = name;
            fontNames = new[] { name };
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    public enum TextureFormat { RGB24 }

    public enum FilterMode { Point }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>
        /// ReadPixels, Apply and Graphics.Blit do nothing here, so no pixels are ever copied,
        /// unlike in Unity.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        public void Apply() { }

        /// <summary>A blank image of the texture's size, as a binary PGM whose header states that size.</summary>
        public byte[] EncodeToJPG()
        {
            // These bytes form a PGM image, not a JPEG as Unity returns, so a reader that expects
            // JPEG data will not take them.
            byte[] header = Encoding.ASCII.GetBytes("P5\n" + width + " " + height + "\n255\n");
            return header.Concat(new byte[width * height]).ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture { width = width, height = height };
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class Resources
    {
        /// <summary>Loads dataPath/Resources/PATH.*, or null when there is no such file.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            return file == null ? null : Asset(systemTypeInstance, file, () => File.ReadAllBytes(file));
        }

        internal static Object Asset(Type type, string file, Func<byte[]> read)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(Font)) return new Font(name);
            // A texture from Resources or a bundle has size 0 by 0 here, whatever its file holds.
            if (type == typeof(Texture2D)) return new Texture2D(0, 0) { name = name };
            if (type == typeof(TextAsset)) return new TextAsset { name = name, bytes = read() };
            // Any type other than Font, Texture2D or TextAsset gives null here, even when the file
            // exists.
            return null;
        }
    }

    public class AssetBundle : Object
    {
        private ZipArchive archive;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return new AssetBundle { archive = new ZipArchive(new MemoryStream(binary)) };
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
        }

        public string[] GetAllAssetNames()
        {
            return archive.Entries.Where(e => e.Name != "").Select(e => e.FullName).ToArray();
        }

        /// <summary>Loads the entry named so, or whose file name without extension is so.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => e.Name != "" &&
                (e.FullName.Equals(name, StringComparison.OrdinalIgnoreCase) || Path.GetFileNameWithoutExtension(e.Name).Equals(name, StringComparison.OrdinalIgnoreCase)));
            if (entry == null)
            {
                return null;
            }
            return Resources.Asset(typeof(T), entry.Name, () =>
            {
                using (MemoryStream data = new MemoryStream())
                {
                    entry.Open().CopyTo(data);
                    return data.ToArray();
                }
            }) as T;
        }
    }

    public static class PlayerPrefs
    {
        private static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Read().TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value.ToString();
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }

        private static Dictionary<string, string> Read()
        {
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
        }
    }
}
