// Stand-in helper for UnityEngine asset loading (Resources, AssetBundle): turns a file's bytes into the asset type asked for.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    internal static class AssetFiles
    {
        internal static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        internal static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif" };
        internal static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

        static bool Is(string file, string[] extensions) { return extensions.Contains(Path.GetExtension(file).ToLowerInvariant()); }

        /// <summary>Text as TextAsset (or a ScriptableObject filled from .json), images as Texture2D/Sprite, audio as AudioClip; null when the file does not fit the type.</summary>
        internal static Object Convert(string fileName, Func<byte[]> read, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            Object asset = null;
            if (Is(fileName, TextExtensions))
            {
                if (type.IsAssignableFrom(typeof(TextAsset)))
                    asset = new TextAsset(read());
                else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && Path.GetExtension(fileName).ToLowerInvariant() == ".json")
                {
                    var so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(System.Text.Encoding.UTF8.GetString(read()), so);
                    asset = so;
                }
            }
            else if (Is(fileName, ImageExtensions))
            {
                if (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D)))
                    asset = TextureFrom(read());
                else if (type == typeof(Sprite))
                {
                    var tex = TextureFrom(read());
                    // The sprite always covers the whole texture with a centred pivot, so importer
                    // settings such as sprite sheets or custom pivots are not reproduced.
                    asset = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
            else if (Is(fileName, AudioExtensions))
            {
                if (type == typeof(Object) || type == typeof(AudioClip))
                    asset = AudioClip.FromBytes(name, read());
            }
            if (asset != null) asset.name = name;
            return asset;
        }

        internal static Texture2D TextureFrom(byte[] bytes)
        {
            var tex = new Texture2D(2, 2);
            if (bytes != null && bytes.Length > 0) tex.LoadImage(bytes);
            return tex;
        }
    }
}
