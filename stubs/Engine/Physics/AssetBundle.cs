// Stand-in for the Unity engine: AssetBundle in the stand-in's own format, a text file that lists one asset path a line; a prefab path loads as an empty object of that name.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<string> paths = new List<string>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || System.Array.IndexOf(binary, (byte)0) >= 0) return null;
            var bundle = new AssetBundle();
            foreach (var line in Encoding.UTF8.GetString(binary).Split('\n'))
                if (line.Trim().Length > 0) bundle.paths.Add(line.Trim());
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            return paths.ConvertAll(p => p.ToLowerInvariant()).ToArray();
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var assets = new List<T>();
            foreach (var path in paths)
            {
                var asset = Load(path) as T;
                if (asset) assets.Add(asset);
            }
            return assets.ToArray();
        }

        private Object Load(string path)
        {
            // Only paths ending in .prefab load, each as a new empty GameObject named after the
            // file, whereas a real bundle loads every asset it holds.
            if (!path.EndsWith(".prefab", System.StringComparison.OrdinalIgnoreCase)) return null;
            Object asset;
            if (!loaded.TryGetValue(path, out asset) || !asset)
            {
                var go = new GameObject(Path.GetFileNameWithoutExtension(path));
                DontDestroyOnLoad(go);
                loaded[path] = asset = go;
            }
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in loaded.Values)
                    Destroy(asset);
            loaded.Clear();
            Destroy(this);
        }
    }
}
