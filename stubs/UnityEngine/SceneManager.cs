// Stand-in for the Unity engine (which these machines cannot run): scenes, built by code that
// the host registers with Host.AddScene in place of scene files.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string activeScene = "";
        private static string pendingScene;
        private static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene()
        {
            return new Scene { name = activeScene };
        }

        /// <summary>
        /// Only single loading by name exists here. Unity's overloads that take a build index or a
        /// LoadSceneMode aren't offered, so sceneLoaded always reports Single.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (!Host.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not registered with the host.");
                return;
            }
            pendingScene = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            LoadScene(sceneName);
            pendingOperations.Add(operation);
            return operation;
        }

        // At the start of a frame: the old scene's objects go, then the new scene is built.
        internal static void LoadPending()
        {
            if (pendingScene == null)
            {
                return;
            }
            string sceneName = pendingScene;
            pendingScene = null;
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (ReferenceEquals(go.transform.parent, null) && !go.dontDestroyOnLoad)
                {
                    Host.DestroyNow(go);
                }
            }
            if (activeScene.Length > 0)
            {
                sceneUnloaded?.Invoke(GetActiveScene());
            }
            activeScene = sceneName;
            Host.suspended++;
            try
            {
                Host.scenes[sceneName]();
            }
            finally
            {
                Host.suspended--;
            }
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (ReferenceEquals(go.transform.parent, null) && go.activeSelf)
                {
                    Host.Activate(go);
                }
            }
            foreach (AsyncOperation operation in pendingOperations)
            {
                operation.isDone = true;
            }
            pendingOperations.Clear();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            activeScene = "";
            pendingScene = null;
            pendingOperations.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
