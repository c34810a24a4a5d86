using UnityEngine;

/// <summary>
/// The boot level's component (level 0, beside the persistent managers). It starts the game by
/// loading the main level (1), and keeps IsStartup true until that first load is over, so that
/// GameManager.OnLevelWasLoaded skips its after-tutorial set-up on the boot load and runs it on a
/// later load of the main level.
/// </summary>
public class StartupManager : MonoBehaviour
{
	public static bool IsStartup;

	public int mainLevel = 1;

	void Awake()
	{
		IsStartup = true;
		// Kept across the load so that it can end the start-up once the main level is in.
		DontDestroyOnLoad(gameObject);
		Application.LoadLevel(mainLevel);
	}

	void Update()
	{
		// The first Update after the load: every OnLevelWasLoaded of that load has been sent.
		if (Application.loadedLevel == mainLevel)
		{
			IsStartup = false;
			Destroy(gameObject);
		}
	}
}
