// Stand-in for the Unity engine: Resources and TextAsset. The game's Resources folder is copied beside the
// program (AppContext.BaseDirectory/Resources). A TextAsset is read from Resources/<path>.<any extension>
// (null when there is no such file). There is no art here, so any other asset type (Sprite, prefab
// GameObject, AudioClip, Material...) loads as a blank placeholder named after the last part of the path.
// Loaded assets are kept, so loading the same path again gives the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(string text)
        {
            _bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(string name, byte[] bytes)
        {
            objectName = name;
            _bytes = bytes;
        }

        public byte[] bytes { get { return (byte[])_bytes.Clone(); } }

        public string text
        {
            get
            {
                var preamble = Encoding.UTF8.GetPreamble();
                bool bom = _bytes.Length >= preamble.Length && _bytes.Take(preamble.Length).SequenceEqual(preamble);
                return bom ? Encoding.UTF8.GetString(_bytes, preamble.Length, _bytes.Length - preamble.Length) : Encoding.UTF8.GetString(_bytes);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        /// <summary>The folder the assets are read from: Resources beside the program.</summary>
        internal static string RootFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>Without a type only files exist here, so this gives a TextAsset or null.</summary>
        public static Object Load(string path)
        {
            return Load(path, typeof(TextAsset));
        }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            Object asset;
            if (_loaded.TryGetValue(key, out asset) && asset)
                return asset;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var file = FindFile(path);
                asset = file != null ? new TextAsset(AssetName(path), File.ReadAllBytes(file)) : null;
            }
            else
            {
                asset = Placeholder(type, AssetName(path));
            }
            if (asset != null)
                _loaded[key] = asset;
            return asset;
        }

        /// <summary>Every asset in the folder Resources/path (and below it) or in the file Resources/path.*.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var files = new List<string>();
            var folder = Path.Combine(RootFolder, path);
            if (Directory.Exists(folder))
                files.AddRange(Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
            var single = FindFile(path);
            if (single != null)
                files.Add(single);
            var assets = new List<T>();
            foreach (var file in files)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var relative = Path.ChangeExtension(Path.GetRelativePath(RootFolder, file), null).Replace('\\', '/');
                var asset = typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object)
                    ? new TextAsset(name, File.ReadAllBytes(file))
                    : Load(relative, typeof(T));
                if (asset is T)
                    assets.Add((T)asset);
            }
            return assets.ToArray();
        }

        internal static void Clear()
        {
            _loaded.Clear();
        }

        private static string AssetName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        private static string FindFile(string path)
        {
            var full = Path.Combine(RootFolder, path);
            var folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
                return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(folder, name + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        /// <summary>A blank asset: a prefab is an inactive-in-scene GameObject (with the component, if one is asked for).</summary>
        private static Object Placeholder(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = new GameObject(name, true);
                if (type == typeof(GameObject))
                    return prefab;
                if (type == typeof(Transform))
                    return prefab.transform;
                return type.IsAbstract ? null : prefab.AddComponent(type);
            }
            if (type.IsAbstract)
                return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.objectName = name;
            return asset;
        }
    }
}
