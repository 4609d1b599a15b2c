using UnityEngine;

/// <summary>
/// One live component of type T, reached through instance. The first access finds the one in
/// the scene or makes it on a new GameObject named after T; either way it is kept across scene
/// loads. DestroySingleton removes it, so the next access makes a fresh one.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Component
{
	private static T _instance;
	// The last destroyed instance; it stays findable until the end of the frame.
	private static T _destroyed;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				foreach (T candidate in FindObjectsOfType<T>())
				{
					if (candidate != _destroyed)
					{
						_instance = candidate;
						break;
					}
				}
				if (_instance == null)
				{
					// Awake runs inside AddComponent and registers the new component itself.
					GameObject obj = new GameObject(typeof(T).Name);
					_instance = obj.AddComponent<T>();
				}
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	/// <summary>
	/// Registers this component as the instance before the subclass's own Awake work, so managers
	/// that reach each other from Awake find it. A second copy destroys itself.
	/// </summary>
	protected virtual void Awake()
	{
		if (_instance == null)
		{
			_instance = this as T;
			DontDestroyOnLoad(gameObject);
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}
	}

	protected virtual void OnApplicationQuit()
	{
	}

	public static void DestroySingleton()
	{
		if (_instance != null)
		{
			Destroy(_instance.gameObject);
			_destroyed = _instance;
		}
		_instance = null;
	}
}
