using UnityEngine;
using System;

/// <summary>
/// A new player's first screen. Choosing a faction gives the player that faction's starting leader
/// card (the StartingLeaderCards row of the faction) and starts the tutorial level the same way an
/// unfinished tutorial resumes (the tutorialProgress / tutorialLeaderCardID prefs and GameManager's
/// LoadLevelAsync). A player already logged in (after an account reset) changes faction on the
/// server instead.
/// </summary>
public class FactionSelectionScreenUIManager : Singleton<FactionSelectionScreenUIManager>
{
	public GameObject factionSelectionPanel;

	public void ShowFactionSelectionPanel(bool show)
	{
		factionSelectionPanel.SetActive(show);
	}

	public void FactionSelected(FactionType faction)
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		Debug.Log("Faction selected: " + faction);
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_session_step", "factionSelected", faction.ToString());
		gm.playerStats.playerFaction = faction;
		ShowFactionSelectionPanel(false);

		if (gm.IsPlayerLoggedIn())
		{
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);
			gm.SelectNewPlayerFaction(faction);
			return;
		}

		gm.playerStats.leaderCardID = gm.leaderCardIDs[StartingLeaderRow(faction), 0];
		gm.firstLeaderCardID = gm.playerStats.leaderCardID;
		PlayerPrefs.SetInt("tutorialProgress", (int)TutorialState.Unstarted);
		PlayerPrefs.SetInt("tutorialLeaderCardID", gm.playerStats.leaderCardID);
		PlayerPrefs.Save();

		Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(true);
		gm.StartCoroutine("LoadLevelAsync");
	}

	/// <summary>
	/// StartingLeaderCards holds one row per faction, in the enum's order without None.
	/// </summary>
	private int StartingLeaderRow(FactionType faction)
	{
		int row = 0;
		foreach (FactionType f in Enum.GetValues(typeof(FactionType)))
		{
			if (f == faction)
			{
				break;
			}
			if (f != FactionType.None)
			{
				row++;
			}
		}
		return row;
	}
}
