// Stand-in for UnityEngine.Resources (Unity engine): text files under any Resources folder of the repository, else placeholder prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static string[] s_Folders;
        private static string s_FoldersRoot;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>A text asset from a file path.* below a Resources folder; a Material of that name; else a placeholder prefab
        /// (unit cube, MeshRenderer, and the MonoBehaviour named like the path's last segment if one exists).</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (systemTypeInstance == typeof(Material))
            {
                return new Material(Shader.Find("Standard")) { name = name };
            }
            if (!s_Loaded.TryGetValue(path, out Object asset) || asset == null)
            {
                string file = FindFile(path);
                asset = file != null ? new TextAsset(File.ReadAllBytes(file)) { name = name } : CreatePlaceholder(name);
                s_Loaded[path] = asset;
            }
            if (systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) ? go.GetComponent(systemTypeInstance) : null;
        }

        private static string FindFile(string path)
        {
            if (s_Folders == null || s_FoldersRoot != Application.dataPath)
            {
                s_FoldersRoot = Application.dataPath;
                s_Folders = Directory.Exists(s_FoldersRoot)
                    ? Directory.GetDirectories(s_FoldersRoot, "Resources", SearchOption.AllDirectories).Where(d => !d.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar) && !d.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)).OrderBy(d => d, StringComparer.Ordinal).ToArray()
                    : new string[0];
            }
            string relative = path.Replace('/', Path.DirectorySeparatorChar);
            foreach (string folder in s_Folders)
            {
                string dir = Path.GetDirectoryName(Path.Combine(folder, relative));
                if (Directory.Exists(dir))
                {
                    string file = Directory.GetFiles(dir, Path.GetFileName(relative) + ".*").Where(f => !f.EndsWith(".meta") && !f.EndsWith(".cs")).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        private static GameObject CreatePlaceholder(string name)
        {
            GameObject prefab = PlaceholderPrefab.Create(name);
            prefab.MarkAsAsset();
            Type script = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
            if (script != null)
            {
                prefab.AddComponent(script);
            }
            return prefab;
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_Folders = null;
        }
    }
}
