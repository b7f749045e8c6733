// Stand-in for the engine's Time, Application, Debug, PlayerPrefs, Resources and ScriptableObject
// (UnityEngine), written for this project from what src/ calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScale;
            time += deltaTime;
            // realtimeSinceStartup grows by the unscaled step each frame instead of following the
            // wall clock as in Unity, so WaitForSecondsRealtime counts frame steps.
            realtimeSinceStartup += unscaled;
            frameCount++;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0;
            frameCount = 0;
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string dataPath;

        // A folder that lasts between runs; whoever plays the engine may point it elsewhere.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                    dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "battle-game");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; PlayerPrefs.Unload(); }
        }
        public static bool isPlaying { get { return true; } }
        // The network state is a device: whoever plays the engine sets it.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message, Object context = null) { Console.Error.WriteLine("Error: " + message); }
    }

    // Kept in a file under Application.persistentDataPath, written at every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        internal static void Unload() { values = null; }

        static void Set(string key, string value)
        {
            Values[key] = value;
            var lines = new List<string>();
            foreach (var pair in values) lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
            File.WriteAllLines(FilePath, lines);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static int GetInt(string key) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : 0; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static string GetString(string key) { return Values.TryGetValue(key, out string v) ? v : ""; }
    }

    // What was put under a path, else a blank placeholder of the asked type (missing art).
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Add(string path, Object asset)
        {
            asset.isAsset = true;
            if (asset is GameObject go) MarkAsset(go);
            assets[path] = asset;
        }

        static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform.children) MarkAsset(child.gameObject);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// Unity returns null for a path with no asset. This stub instead makes a blank object of
        /// the asked type, names it after the last part of the path and stores it under that path,
        /// so later loads of the path get the same blank.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out Object asset)) return type.IsInstanceOfType(asset) ? asset : null;
            Object blank;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                Engine.CreatingAssets = true;
                blank = new GameObject(Path.GetFileName(path));
                Engine.CreatingAssets = false;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) blank = ScriptableObject.CreateInstance(type);
            else blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            Add(path, blank);
            return blank;
        }

        internal static void Reset() { assets.Clear(); }
    }

    // A text file asset (the maps' battle xml).
    public class TextAsset : Object
    {
        public string text = "";
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
