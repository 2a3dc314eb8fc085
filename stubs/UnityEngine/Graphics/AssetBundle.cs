// Stand-in for UnityEngine.AssetBundle (Unity engine): bundle content is not read; a bundle holds one blank placeholder prefab.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private const string PrefabName = "placeholder";

        private GameObject m_prefab;

        private static AssetBundle LoadFromMemory(byte[] binary)
        {
            // Any non-empty byte array yields a bundle without its bytes being read, where Unity
            // gives null for data that is not a valid asset bundle.
            return binary == null || binary.Length == 0 ? null : new AssetBundle { name = PrefabName };
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest(LoadFromMemory(binary));
        }

        private GameObject Prefab
        {
            get
            {
                if (m_prefab == null)
                {
                    m_prefab = PlaceholderPrefab.Create(PrefabName);
                }
                return m_prefab;
            }
        }

        public string[] GetAllAssetNames() => new[] { "assets/" + PrefabName + ".prefab" };

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        private Object LoadAsset(string name, Type type)
        {
            bool named = string.Equals(name, PrefabName, StringComparison.OrdinalIgnoreCase)
                         || string.Equals(name, GetAllAssetNames()[0], StringComparison.OrdinalIgnoreCase)
                         || string.Equals(name, PrefabName + ".prefab", StringComparison.OrdinalIgnoreCase);
            return named && type.IsAssignableFrom(typeof(GameObject)) ? Prefab : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var result = new List<T>();
            if (Prefab is T asset)
            {
                result.Add(asset);
            }
            return result.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && m_prefab != null)
            {
                DestroyImmediate(m_prefab);
            }
            m_prefab = null;
        }
    }
}
