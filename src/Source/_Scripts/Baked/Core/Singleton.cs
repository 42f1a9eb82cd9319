using UnityEngine;

// A scene component that is found by its type: Instance is the one that called InitializeSingleton (or the one in the scene).
public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	static T ms_Instance;

	public static T Instance
	{
		get
		{
			if (ms_Instance == null)
			{
				ms_Instance = FindObjectOfType<T>();
			}
			return ms_Instance;
		}
	}

	public abstract string GetName();

	protected virtual void Awake()
	{
		InitializeSingleton();
	}

	protected void InitializeSingleton()
	{
		ms_Instance = (T)this;
		DontDestroyOnLoad(gameObject);
	}
}
