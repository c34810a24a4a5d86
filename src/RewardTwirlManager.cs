using UnityEngine;

/// <summary>
/// The spinning light behind reward, level-up and unlock screens.
/// </summary>
public class RewardTwirlManager : Singleton<RewardTwirlManager>
{
	public GameObject rewardTwirl;
	public float twirlDegreesPerSecond = 30f;

	public void ShowRewardTwirl(bool show)
	{
		rewardTwirl.SetActive(show);
		if (show)
		{
			rewardTwirl.transform.localRotation = Quaternion.identity;
		}
	}

	void Update()
	{
		if (rewardTwirl != null && rewardTwirl.activeSelf)
		{
			rewardTwirl.transform.Rotate(0f, 0f, twirlDegreesPerSecond * Time.deltaTime);
		}
	}
}
