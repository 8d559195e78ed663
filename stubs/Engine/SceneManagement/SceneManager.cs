// Stand-in for the engine's UnityEngine.SceneManagement: scenes are not written, so loading records the scene's name
// (and, for a single load, restarts Time.timeSinceLevelLoad); it creates and destroys nothing.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        /// <summary>A setting: the scene names in build order, so a load by index records the scene's name.</summary>
        public static readonly List<string> scenesInBuild = new List<string>();
        /// <summary>The names of the scenes loaded now, in load order.</summary>
        public static readonly List<string> loadedScenes = new List<string>();

        public static void LoadScene(string _sceneName, LoadSceneMode _mode)
        {
            if (_mode == LoadSceneMode.Single)
            {
                loadedScenes.Clear();
                Time.levelLoadTime = Time.time;
            }
            loadedScenes.Add(_sceneName);
        }

        public static void LoadScene(int _sceneBuildIndex, LoadSceneMode _mode) { LoadScene(NameOf(_sceneBuildIndex), _mode); }

        public static AsyncOperation UnloadSceneAsync(string _sceneName)
        {
            loadedScenes.Remove(_sceneName);
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(int _sceneBuildIndex) { return UnloadSceneAsync(NameOf(_sceneBuildIndex)); }

        /// <summary>The build list's name for the index, or "#index" when the host gave no name for it.</summary>
        private static string NameOf(int _index)
        {
            return _index >= 0 && _index < scenesInBuild.Count ? scenesInBuild[_index] : "#" + _index;
        }
    }
}
