// Stand-in for the engine's AssetBundle and AssetBundleCreateRequest. A bundle is a text file in the stand-in's own
// format: the first line is "#standin-assetbundle 1", then one asset path per line (e.g. "assets/stages/siren.prefab").
// Each asset loads as a blank placeholder: a TextAsset for .bytes/.txt paths, otherwise a GameObject named after the
// asset under an inactive holder (so it acts as a prefab). WriteFile and RegisterAsset are the stand-in's own API, for
// tests and the host: write a bundle file, and give an asset real content (a prefab carrying components, a TextAsset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private const string Magic = "#standin-assetbundle 1";

        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        private static readonly List<(string bundle, string asset, Object content)> s_registered = new List<(string, string, Object)>();

        private readonly string[] m_assetPaths;
        private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private GameObject m_holder;

        private AssetBundle(string _name, string[] _assetPaths)
        {
            name = _name;
            m_assetPaths = _assetPaths;
        }

        #region Stand-in API (not the engine's)

        /// <summary>Writes a bundle file in the stand-in format listing the given asset paths.</summary>
        public static void WriteFile(string _path, params string[] _assetPaths)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(_path, new[] { Magic }.Concat(_assetPaths));
        }

        /// <summary>
        /// Gives the asset that LoadAsset(_assetName) finds in the named bundle this content instead of a blank placeholder.
        /// A GameObject is copied into the bundle's inactive holder on load; build it under an inactive parent so it never wakes.
        /// </summary>
        public static void RegisterAsset(string _bundleName, string _assetName, Object _content)
        {
            s_registered.RemoveAll(_r => Same(_r.bundle, _bundleName) && Same(_r.asset, _assetName));
            s_registered.Add((_bundleName, _assetName, _content));
        }

        #endregion

        public static AssetBundleCreateRequest LoadFromFileAsync(string _path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            Task.Run(() =>
            {
                string[] lines = null;
                try
                {
                    lines = File.ReadAllLines(_path);
                }
                catch (Exception)
                {
                }
                StandIn.EngineLoop.Post(() =>
                {
                    request.assetBundle = Open(_path, lines);
                    request.Complete();
                });
            });
            return request;
        }

        /// <summary>Unloads every loaded bundle (as Unload on each).</summary>
        public static void UnloadAllAssetBundles(bool _unloadAllObjects)
        {
            foreach (AssetBundle bundle in s_loaded.ToArray())
            {
                bundle.Unload(_unloadAllObjects);
            }
        }

        /// <summary>The asset paths, lower case as the engine gives them.</summary>
        public string[] GetAllAssetNames() { return m_assetPaths.Select(_p => _p.ToLowerInvariant()).ToArray(); }

        /// <summary>True for a listed asset path or file name (with or without extension), ignoring case.</summary>
        public bool Contains(string _name) { return Find(_name) != null; }

        public Object LoadAsset(string _name) { return Load(_name, typeof(Object)); }

        public T LoadAsset<T>(string _name) where T : Object { return (T)Load(_name, typeof(T)); }

        /// <summary>Releases the bundle; with true also destroys the assets loaded from it.</summary>
        public void Unload(bool _unloadAllLoadedObjects)
        {
            s_loaded.Remove(this);
            if (_unloadAllLoadedObjects)
            {
                foreach (Object asset in m_assets.Values.Where(_a => !(_a is GameObject) && !s_registered.Any(_r => ReferenceEquals(_r.content, _a))))
                {
                    DestroyImmediate(asset);
                }
                if (m_holder != null) DestroyImmediate(m_holder);
            }
            m_assets.Clear();
            m_holder = null;
            destroyed = true;
        }

        private static AssetBundle Open(string _path, string[] _lines)
        {
            if (_lines == null)
            {
                Debug.LogError("Unable to open archive file: " + _path);
                return null;
            }
            if (_lines.Length == 0 || _lines[0].Trim() != Magic)
            {
                Debug.LogError("Unable to read header from archive file: " + _path);
                return null;
            }
            string bundleName = Path.GetFileName(_path);
            if (s_loaded.Any(_b => Same(_b.name, bundleName)))
            {
                Debug.LogError("The AssetBundle '" + _path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle(bundleName, _lines.Skip(1).Select(_l => _l.Trim()).Where(_l => _l.Length > 0).ToArray());
            s_loaded.Add(bundle);
            return bundle;
        }

        private Object Load(string _name, Type _type)
        {
            string path = Find(_name);
            if (path == null) return null;
            if (!m_assets.TryGetValue(path, out Object asset) || asset == null)
            {
                asset = Create(path);
                m_assets[path] = asset;
            }
            return _type.IsInstanceOfType(asset) ? asset : null;
        }

        private Object Create(string _path)
        {
            string assetName = Path.GetFileNameWithoutExtension(_path);
            Object content = s_registered.LastOrDefault(_r => Same(_r.bundle, name) && Find(_r.asset) == _path).content;
            if (content != null && !(content is GameObject))
            {
                return content;
            }
            string extension = Path.GetExtension(_path).ToLowerInvariant();
            if (content == null && (extension == ".bytes" || extension == ".txt"))
            {
                return new TextAsset { name = assetName };
            }
            if (m_holder == null)
            {
                m_holder = new GameObject("AssetBundle " + name);
                m_holder.SetActive(false);
            }
            GameObject prefab = content != null ? Instantiate((GameObject)content, m_holder.transform) : new GameObject(assetName);
            prefab.transform.SetParent(m_holder.transform, false);
            prefab.name = assetName;
            return prefab;
        }

        private string Find(string _name)
        {
            return _name == null ? null : m_assetPaths.FirstOrDefault(_p => Matches(_p, _name));
        }

        private static bool Matches(string _path, string _name)
        {
            return Same(_path, _name) || Same(Path.GetFileName(_path), _name) || Same(Path.GetFileNameWithoutExtension(_path), _name);
        }

        private static bool Same(string _a, string _b) { return string.Equals(_a, _b, StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>What LoadFromFileAsync returns; assetBundle is null when the file could not be loaded.</summary>
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
