using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Drives the tutorial level (2): it plays the intro cutscene, whose own steps lead through the
/// name entry (EnterNameUIManager) to the leader card and the account panel, where the player
/// finishes as guest or with Facebook (CutsceneManager) and the account is created
/// (GameManager.TutorialCompleted). The steps that the scene's FSMs took on PlayMaker events are
/// taken here in code.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
	[Header("Leader Card Range")]
	public Image leaderRangeIcon;
	// One slot per reachable row, nearest first.
	public TutorialRangeSlot[] rangeSlots;

	[Header("Tutorial PVP Result")]
	public int[] fakeStarPoints = { 50, 70, 200, 0, 0 };
	public int fakeStackBonus = 20;
	public int fakeCreatureBonus = 0;
	public int fakeSurvivalBonus = 60;

	[Header("Analytics")]
	public string tutorialEventName = "tutorial";

	// Time from the eyes opening to the end of CutsceneManager's hand sequence.
	private const float handSequenceEyesToEnd = 2.5f;

	void Start()
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		PlayerPrefs.SetInt("tutorialProgress", (int)TutorialState.InProgress);
		PlayerPrefs.SetInt("tutorialLeaderCardID", gm.playerStats.leaderCardID);
		PlayerPrefs.Save();
		PlayMakerGlobals.Instance.Variables.GetFsmString("tutorialEventName").Value = tutorialEventName;
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_session_step", "tutorialStarted");

		Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);
		SingletonPersistent<AudioManager>.Instance.BeginIntroMusic(true);
		Singleton<CutsceneManager>.Instance.PlayCutscene(Cutscene.FTUE_Introduction);
		StartCoroutine(ResumeAfterHandSequence());
	}

	/// <summary>
	/// The hand sequence ends on the PlayMaker event "DisplayNextDialogue": Horus appears with his
	/// eyes shut, the sequence opens them and ends 2.5 s later, and the dialogue goes on.
	/// </summary>
	IEnumerator ResumeAfterHandSequence()
	{
		CutsceneManager cutscene = Singleton<CutsceneManager>.Instance;
		while (!cutscene.characterHorus.activeSelf || cutscene.characterHorusEyes.activeSelf)
		{
			yield return null;
		}
		while (!cutscene.characterHorusEyes.activeSelf)
		{
			yield return null;
		}
		yield return new WaitForSeconds(handSequenceEyesToEnd);
		cutscene.DisplayNextDialogue();
	}

	/// <summary>
	/// The last step of the tutorial's profile pick: the tutorial is complete and the account is
	/// created with the chosen leader card, unless it already exists.
	/// </summary>
	public void TutorialOfficiallyComplete()
	{
		PlayerPrefs.SetInt("tutorialProgress", (int)TutorialState.Completed);
		PlayerPrefs.Save();
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_session_step", "tutorialOfficiallyComplete");
		if (!SingletonPersistent<GameManager>.Instance.IsPlayerLoggedIn())
		{
			SingletonPersistent<GameManager>.Instance.TutorialCompleted();
		}
	}

	/// <summary>
	/// Shows the leader card's range: its icon, and the rows it reaches (short one, medium two,
	/// long and the special ranges all).
	/// </summary>
	public void UpdateRangeIcon(int range)
	{
		leaderRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[range];
		for (int i = 0; i < rangeSlots.Length; i++)
		{
			rangeSlots[i].SetEmphasis(i < range);
		}
	}

	/// <summary>
	/// The tutorial's PVP battle shows a set score instead of the points the battle earned.
	/// </summary>
	public void SetFakePVPScore(BattleUIManager battleUI)
	{
		int starPointSum = 0;
		for (int i = 0; i < battleUI.starPoints.Length; i++)
		{
			int points = (i < fakeStarPoints.Length) ? fakeStarPoints[i] : 0;
			battleUI.starPoints[i].text = points.ToString();
			starPointSum += points;
		}
		battleUI.stackBonus.text = fakeStackBonus.ToString();
		battleUI.creatureBonus.text = fakeCreatureBonus.ToString();
		starPointSum += fakeStackBonus + fakeCreatureBonus;
		battleUI.killBonus.text = starPointSum.ToString();
		battleUI.survivalBonus.text = fakeSurvivalBonus.ToString();
		string total = (starPointSum + fakeSurvivalBonus).ToString();
		battleUI.pointsTotal.text = total;
		battleUI.pointsTotalEye.text = total;
		battleUI.quickPointsTotal.text = total;
	}

	public void SendEventToAnalyticsWithString2(string eventName, string parameter, string parameter2)
	{
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(eventName, parameter, parameter2);
	}

	public void SendEventToAnalyticsWithString3(string eventName, string parameter, string parameter2, string parameter3)
	{
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(eventName, parameter, parameter2, parameter3);
	}

	/// <summary>
	/// The tutorial level is left for the main level once the account exists: the tutorial is then
	/// over and is not resumed at the next start.
	/// </summary>
	void OnDestroy()
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		if (gm != null && gm.IsPlayerLoggedIn())
		{
			PlayerPrefs.DeleteKey("tutorialProgress");
			PlayerPrefs.DeleteKey("tutorialLeaderCardID");
			PlayerPrefs.Save();
			SingletonPersistent<AudioManager>.Instance.TutorialResetToNormalVolume();
		}
	}
}
