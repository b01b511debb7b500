// Stand-in for the Unity engine (UnityEngine.SceneManagement): not Unity's code; a scene is the builder that the host registered with EngineLoop.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineLoop.s_activeScene, buildIndex = EngineLoop.SceneIndex(EngineLoop.s_activeScene) };

        public static void LoadScene(string p_sceneName) => EngineLoop.LoadScene(p_sceneName);
        public static void LoadScene(string p_sceneName, LoadSceneMode p_mode) => EngineLoop.LoadScene(p_sceneName);
        public static void LoadScene(int p_sceneBuildIndex) => EngineLoop.LoadScene(p_sceneBuildIndex);
    }
}
