// Stand-in for the engine's scene management (UnityEngine.SceneManagement): the active scene's name,
// LoadScene at the end of the frame and LoadSceneAsync with allowSceneActivation.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string active = "";
        static string pending;
        static AsyncOperation pendingAsync;

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending = sceneName; }

        // Loads over several frames; with allowSceneActivation false it waits at 0.9 progress.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pendingAsync = new AsyncOperation(sceneName);
            return pendingAsync;
        }

        // Called by whoever plays the engine to open the first scene at once.
        public static void Open(string sceneName)
        {
            active = sceneName;
            Engine.ReplaceScene(sceneName);
        }

        internal static void FinishLoading()
        {
            if (pendingAsync != null && pendingAsync.Advance())
            {
                pending = pendingAsync.sceneName;
                pendingAsync = null;
            }
            if (pending == null) return;
            string next = pending;
            pending = null;
            Open(next);
        }

        internal static void Reset()
        {
            active = "";
            pending = null;
            pendingAsync = null;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly string sceneName;
        public bool allowSceneActivation = true;
        public float progress { get; private set; }
        public bool isDone { get; private set; }

        internal AsyncOperation(string sceneName) { this.sceneName = sceneName; }

        // One frame of loading; true once the scene may be activated.
        internal bool Advance()
        {
            progress = Mathf.Min(0.9f, progress + 0.3f);
            if (progress < 0.9f || !allowSceneActivation) return false;
            progress = 1f;
            isDone = true;
            return true;
        }
    }
}
