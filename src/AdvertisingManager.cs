using UnityEngine;
using System.Collections;

/// <summary>
/// The game's wrapper over the rewarded-video ad network, which can't be had here: a stand-in
/// (PlayRewardedVideo below) "plays" the ad. A fully watched ad asks the server for the ad-view reward
/// (GameManager.RequestAdViewReward), which answers with AdViewResult.
/// </summary>
public class AdvertisingManager : SingletonPersistent<AdvertisingManager>
{
	// Simulated length of a rewarded video, in seconds.
	public float adLength = 5f;

	private bool initialized;
	private bool adPlaying;

	public void InitializeAdvertisingPlugins()
	{
		initialized = true;
		Debug.Log("Ad network initialized, a rewarded video is ready");
	}

	public void ShowAdvertisementForReward()
	{
		if (adPlaying)
		{
			return;
		}
		if (!initialized)
		{
			InitializeAdvertisingPlugins();
		}
		StartCoroutine(PlayRewardedVideo());
	}

	/// <summary>
	/// The ad network stand-in: no network and no video; the ad "plays" for adLength seconds of
	/// game time and is always watched to the end.
	/// </summary>
	private IEnumerator PlayRewardedVideo()
	{
		adPlaying = true;
		Debug.Log("Ad network: playing a rewarded video (" + adLength + " s)");
		yield return new WaitForSeconds(adLength);
		adPlaying = false;
		Debug.Log("Ad network: rewarded video watched to the end");
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("ad_reward_watched");
		SingletonPersistent<GameManager>.Instance.RequestAdViewReward();
	}
}
