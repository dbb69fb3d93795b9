// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are registered in code with EngineHost.RegisterScene.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene { name = EngineHost.s_activeScene ?? "" };
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => EngineHost.LoadSceneAsync(sceneName, mode);
	}
}
