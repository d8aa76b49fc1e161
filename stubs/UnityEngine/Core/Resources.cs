// Stand-in for UnityEngine.Resources (Unity engine): assets read from the JSON files under Host.ResourcesRoot.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object result;
        public Object asset => result;
    }

    public static class Resources
    {
        public static Object Load(string path) => AssetLoader.Load(path);
        public static Object Load(string path, Type systemTypeInstance)
        {
            var o = AssetLoader.Load(path);
            if (o == null || systemTypeInstance.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return null;
        }
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Host.ResourcesRoot, path.Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Host.ResourcesRoot, f).Replace('\\', '/'))
                .Select(f => Load(f.Substring(0, f.Length - ".json".Length), systemTypeInstance))
                .Where(o => o != null).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        /// <summary>
        /// The asset is loaded before this returns, so the request already holds its result; Unity
        /// finishes the load over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { result = Load(path, type) };
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        /// <summary>
        /// Frees nothing in this stub, while Unity unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
