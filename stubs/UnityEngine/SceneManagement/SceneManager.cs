// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are built by the
// builders the stand-in host registers; loading and unloading happen at the end of the frame.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	/// <summary>
	/// Only name and isLoaded are given here; Unity's Scene also has path, buildIndex, IsValid,
	/// GetRootGameObjects and more.
	/// </summary>
	public struct Scene
	{
		internal SceneData data;

		internal Scene(SceneData data) { this.data = data; }

		public string name { get { return data == null ? null : data.name; } }

		public bool isLoaded { get { return data != null && data.isLoaded; } }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Scenes.Load(sceneName, mode == LoadSceneMode.Single);
		}

		public static bool UnloadScene(string sceneName) { return Scenes.Unload(sceneName); }

		public static Scene GetActiveScene() { return new Scene(Scenes.Active); }

		public static Scene GetSceneByName(string name) { return new Scene(Scenes.Find(name)); }

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			if (go == null || scene.data == null || go.transform.parent != null)
			{
				Debug.LogError("MoveGameObjectToScene: needs a root object and a valid scene.");
				return;
			}
			if (!scene.isLoaded)
				throw new System.ArgumentException("MoveGameObjectToScene: the scene to move to is not loaded.");
			go.rootScene = scene.data;
		}
	}
}
