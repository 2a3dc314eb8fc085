// Stand-in for UnityEngine.Resources (Unity engine): text files under any Resources folder of the repository, else placeholder prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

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
            // Every Material request gives a new, uncached Standard-shader material named after
            // the path, whatever exists on disk, so two loads of one path give different objects.
            // Unity returns the stored asset, or null if there is none.
            if (systemTypeInstance == typeof(Material))
            {
                return new Material(Shader.Find("Standard")) { name = name };
            }
            // A Texture2D with no matching file becomes a blank 8 by 8 texture, where Unity
            // returns null.
            if (systemTypeInstance == typeof(Texture2D) && FindFile(path) == null)
            {
                return new Texture2D(8, 8) { name = name };
            }
            if (!s_Loaded.TryGetValue(path, out Object asset) || asset == null)
            {
                string file = FindFile(path);
                // A path with no file gives a placeholder prefab instead of Unity's null. Any
                // other file is read as a TextAsset, so asking for an image type returns null
                // below even when the file exists.
                asset = file == null ? CreatePlaceholder(name, new string[0])
                    : file.EndsWith(".prefab") ? CreatePlaceholder(name, File.ReadAllLines(file)) : new TextAsset(File.ReadAllBytes(file)) { name = name };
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

        /// <summary>The placeholder prefab; a .prefab file describes it in lines "materials <name>...", "child <name>", "component <MonoBehaviour>" and "field <MonoBehaviour> <field> <asset path>..." (one asset, or a list).</summary>
        private static GameObject CreatePlaceholder(string name, string[] description)
        {
            GameObject prefab = PlaceholderPrefab.Create(name);
            prefab.MarkAsAsset();
            foreach (string[] line in description.Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 1))
            {
                if (line[0] == "materials")
                {
                    prefab.GetComponent<MeshRenderer>().sharedMaterials = line.Skip(1).Select(m => new Material(Shader.Find("Standard")) { name = m }).ToArray();
                }
                else if (line[0] == "child")
                {
                    PlaceholderPrefab.Create(line[1]).transform.SetParent(prefab.transform, false);
                }
                else if (line[0] == "component" && FindScript(line[1]) != null)
                {
                    prefab.AddComponent(FindScript(line[1]));
                }
            }
            Type script = FindScript(name);
            if (script != null && prefab.GetComponent(script) == null)
            {
                prefab.AddComponent(script);
            }
            foreach (string[] line in description.Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 3 && l[0] == "field"))
            {
                Component component = FindScript(line[1]) is Type type ? prefab.GetComponent(type) : null;
                FieldInfo field = component?.GetType().GetField(line[2], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                {
                    continue;
                }
                Type assetType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.IsGenericType ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
                var assets = Array.CreateInstance(assetType, line.Length - 3);
                for (int i = 3; i < line.Length; i++)
                {
                    assets.SetValue(Load(line[i], assetType), i - 3);
                }
                field.SetValue(component, field.FieldType.IsArray ? assets
                    : field.FieldType.IsGenericType ? Activator.CreateInstance(field.FieldType, assets) : assets.GetValue(0));
            }
            return prefab;
        }

        private static Type FindScript(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_Folders = null;
        }
    }
}
