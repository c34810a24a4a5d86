using UnityEngine;

/// <summary>
/// A scene singleton: Instance is the component of type T in the loaded scene, found on first use
/// and found again once that one is destroyed (after a level load).
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance;
		}
	}
}
