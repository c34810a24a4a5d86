using UnityEngine;

/// <summary>
/// A singleton whose object survives level loads. Several subclasses declare their own Awake, which
/// hides this one, so Instance also keeps the object when it finds it.
/// </summary>
public class SingletonPersistent<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
				if (instance != null)
				{
					DontDestroyOnLoad(instance.gameObject);
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
