/*
 * Shows a panel of daily reward items built from a Reward array and highlights the one at the
 * player's dailyRewardCountInSet index. The receivedDailyReward flag makes the Next button, or
 * Escape while the panel is open, act in two phases. The first press claims the reward: it may
 * record a card pack to open, sends analytics, asks GameManager to open the reward and turns on
 * the loading screen. The second press clears the flag and leaves for the event results or the
 * home screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyRewardUIManager : Singleton<DailyRewardUIManager>
{
	[Header("Panels")]
	public GameObject rewardPanel;
	public GridLayoutGroup rewardLayoutGroup;

	[Header("Reward Stuff")]
	public Text headerText;
	public Text rewardText;
	public GameObject dailyRewardItemPrefab;
	/// <summary>
	/// Instances spawned by the latest PopulateDailyRewardScreen call; hiding the panel destroys
	/// them and empties the list.
	/// </summary>
	List<GameObject> dailyRewardsItemList;

	[Header("Next Button")]
	public Button nextButton;

	/// <summary>
	/// False before the claim press and true after it; it picks both the header text and what the
	/// Next button does.
	/// </summary>
	bool receivedDailyReward;

	void LateUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (IsDailyRewardActive())
			{
				DailyRewardScreenNextButtonPressed();
			}
		}
	}

	public bool IsDailyRewardActive()
	{
		return rewardPanel.activeSelf;
	}

	public void ShowDailyRewardPanel(bool show, Reward[] rewards)
	{
		rewardPanel.SetActive(show);

		if(show)
		{
			// Showing the panel also turns off the loading screen that the claim press turned on.
			PopulateDailyRewardScreen(rewards);
			LoadingScreenUIManager.Instance.Loading(false);
		}
		else
		{
			foreach(GameObject item in dailyRewardsItemList)
			{
				Destroy(item);
			}

			dailyRewardsItemList.Clear();
		}
	}

	void PopulateDailyRewardScreen(Reward[] dailyRewardItems)
	{
		dailyRewardsItemList = new List<GameObject>();

		for(int i = 0; i < dailyRewardItems.Length; i++)
		{
			GameObject item = Instantiate(dailyRewardItemPrefab);
			item.transform.SetParent(rewardLayoutGroup.transform, false);

			string imageName = string.Empty;
			// Coins use the "DailyCandy" sprite with a plus sign. Card packs use their thumbnail
			// from availableCardPacks[rewardID] with no plus. Every other type keeps an empty
			// image name and the plus sign.
			bool makePlus = true;
			switch (dailyRewardItems[i].rewardType)
			{
			case RewardType.NewStackCard:
				break;
                case RewardType.Coins:
                    imageName = "DailyCandy";
                    makePlus = true;
                    break;
			case RewardType.CardPack:
				imageName = SingletonPersistent<GameManager>.Instance.availableCardPacks[dailyRewardItems[i].rewardID].thumbnailImageLoc;
				makePlus = false;
				break;
            case RewardType.NewCharacterCard:
            case RewardType.NewCreatureCard:
            case RewardType.NewCreaturePiece:
            case RewardType.Gems:
            case RewardType.XP:
            case RewardType.Ticket:
                break;
			}

			DailyRewardItem drItem = item.GetComponent<DailyRewardItem>();
			drItem.ChangeAmountText(dailyRewardItems[i].amount, makePlus);
			drItem.ChangeImage((Resources.Load("Store/" + imageName, typeof(Sprite))) as Sprite);

			string text = string.Empty;
			if(!receivedDailyReward)
			{
				text = I2.Loc.ScriptLocalization.Get ("hTodayBonus");
			}
			else
			{
				text = I2.Loc.ScriptLocalization.Get ("hTomorrowBonus");
			}

			// Only the item whose index equals today's count is whitened and sets the header. For
			// example, a count of 2 marks the third item.
			if(i == SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet)
			{
				headerText.text = text;

				drItem.ChangeColor(Color.white);
			}

			dailyRewardsItemList.Add(item);
		}
	}

	public void DailyRewardScreenNextButtonPressed()
	{
		if(!receivedDailyReward)
		{
			receivedDailyReward = true;

            // Even counts in the set (0, 2, 4...) treat today's reward as a card pack and look up
            // dailyRewards[count].rewardID in availableCardPacks.
            if(SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet % 2 == 0)
			{
                CardPack newPack = SingletonPersistent<GameManager>.Instance.availableCardPacks[SingletonPersistent<GameManager>.Instance.dailyRewards[SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet].rewardID];
				CardPackOpeningManager.Instance.lastCardPackOpened = newPack;
			}

            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("daily_reward_received", SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet.ToString(), SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCount.ToString());

            SingletonPersistent<GameManager>.Instance.RequestOpenDailyReward();

			// The count is read after RequestOpenDailyReward, so it is the value that call leaves.
			if(SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet == 8)
			{
				SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.Local9);
			}

			LoadingScreenUIManager.Instance.Loading(true);
		}
		else
		{
			receivedDailyReward = false;

			// Pending event results take priority over returning home.
			if(SingletonPersistent<GameManager>.Instance.currentEventResults != null && SingletonPersistent<GameManager>.Instance.currentEventResults.Length > 0)
			{
				UIManager.Instance.ChangeUIState(UIStateType.EventResult, false, false, null);
			}
			else
			{
				UIManager.Instance.ChangeUIState(UIStateType.Home, true, true, null);
			}
		}
	}
}
