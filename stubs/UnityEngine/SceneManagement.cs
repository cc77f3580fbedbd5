// Stand-in for Unity: SceneManager and Scene. What a scene holds is built by the code the host
// registers with Engine.RegisterScene under the scene's name.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;

        public GameObject[] GetRootGameObjects()
        {
            if (data == null) return new GameObject[0];
            return data.roots.FindAll(go => !go.destroyed).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object obj) => obj is Scene s && s.data == data;
        public override int GetHashCode() => data?.handle ?? 0;
    }

    public static class SceneManager
    {
        /// <summary>The scene loads at the end of the current frame; its objects wake then and start in the next.</summary>
        public static void LoadScene(string sceneName) => Engine.QueueSceneOp(sceneName, LoadSceneMode.Single, false);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueSceneOp(sceneName, mode, false);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.QueueSceneOp(sceneName, LoadSceneMode.Single, true);

        public static Scene GetSceneByName(string name) => new Scene(Engine.FindScene(name));
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.activeScene = scene.data;
            return true;
        }
    }
}
