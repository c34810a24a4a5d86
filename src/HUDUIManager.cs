/*
 * Drives the heads-up display: the currency, level and quest energy texts, the flat energy bar and
 * circular XP fill, the extra refill dots, the ten-segment PvP energy strip and the refill
 * countdown labels. RefreshHUD reads every value from the GameManager's playerStats and, only when
 * asked, hands the two bars to SetCircularBarsToPlayerStats. UpdateCircularBars instead works from
 * cached energy and XP counts, and maxEnergy and maxXP are only set by SetEnergyAndXPValues, so
 * that call must come first. Every bar change goes through the AnimateCircularBars coroutine,
 * which fires one stored completion callback. Update rewrites the countdown texts each frame while
 * their objects are active, and ShowEnergyTimers decides whether they are active.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class HUDUIManager : Singleton<HUDUIManager> 
{
	public GameObject hudPanel;

	public List<Image> battleEnergyDots;

	public Slider questEnergyBar;
	public Text gemText;
	public Text coinsText;
	public GameObject currenciesTransform;
	public GameObject coinsImageToSpin;

	public Text questEnergyText;

	public Color activeDotColor;
	public Color inactiveDotColor;
	public float extraSpinTime = 0.2f;
	public float baseSpinDegrees = 600f;

	[Header("Player Avatar Circle")]
	public GameObject hudPlayerAvatarPanel;
	public Image playerAvatarImage;
	public Image playerCountryFlagImage;
	public GameObject energyDot1;
	public GameObject energyDot2;
	public GameObject energyDot3;

	/// <summary>
	/// Cache that UpdateCircularBars changes in place, so repeated calls add up;
	/// SetEnergyAndXPValues sets all four, while SetCircularBarsToPlayerStats refreshes only
	/// currentEnergy and currentXP.
	/// </summary>
	private int currentEnergy;
	private int maxEnergy;
	private int currentXP;
	private int maxXP;

	/// <summary>
	/// The time of the last key is the animation length in seconds, and the curve's value at time t
	/// is the share of the change already applied, so a curve that ends at 1 brings both bars
	/// exactly to their targets.
	/// </summary>
	public AnimationCurve barSpeedCurve;
	public Image flatEnergyBar;
	public Image circularXPFill;
	public Text playerLevelText;

	[Header("Feedback Bubbles")]
	public FeedbackBubble expFeedbackBubble;
	public FeedbackBubble energyFeedbackBubble;
	/// <summary>
	/// One shared slot: a new non-null callback replaces any pending one, a null argument leaves
	/// the pending one in place, and it is cleared after it runs.
	/// </summary>
	private Action onCircularBarsAnimationComplete;

	public Text questEnergyTimeText;
	public Text battleEnergyTimeText;

	private GameObject questEnergyTimeGameObject;
	private GameObject battleEnergyTimeGameObject;

	private float questRecoverSeconds;
	private float battleRecoverSeconds;

	private bool showingEnergyTimers;

	private void Start ()
	{
		// Cached here, so Update and ShowEnergyTimers can only run safely after Start.
		questEnergyTimeGameObject = questEnergyTimeText.gameObject;
		battleEnergyTimeGameObject = battleEnergyTimeText.gameObject;
	}

	void Update ()
	{
		// Each label is refreshed only while its object is active, so hidden timers cost nothing
		// beyond this check.
		if (questEnergyTimeGameObject.activeSelf)
		{
			questRecoverSeconds = SingletonPersistent<GameManager>.Instance.secondsUntilQuestEnergyRefill;

			if (questRecoverSeconds > 0)
			{
				// Seconds are truncated and then dropped from the text, e.g. 3725 seconds gives 1
				// h 2 min 5 s and shows "1:02".
				TimeSpan t = new TimeSpan(0, 0, (int)questRecoverSeconds);
                questEnergyTimeText.text = t.Hours.ToString("0") + ":" + t.Minutes.ToString("00");
			}
			else
			{
                // When no wait remains the label is cleared rather than showing "0:00".
                questEnergyTimeText.text = string.Empty;
            }
		}

		if (battleEnergyTimeGameObject.activeSelf)
		{
			battleRecoverSeconds = SingletonPersistent<GameManager>.Instance.secondsUntilPVPEnergyRefill;

			if (battleRecoverSeconds > 0)
			{
                TimeSpan t = new TimeSpan(0, 0, (int)battleRecoverSeconds);
                battleEnergyTimeText.text = t.Hours.ToString("0") + ":" + t.Minutes.ToString("00");
            }
			else
			{
                battleEnergyTimeText.text = string.Empty;
            }
		}
	}

	public void UpdateExtraEnergyDots()
	{
		// The dots are cumulative: all three are hidden first, then 2 refills lights dots 1 and 2,
		// any value of 3 or more lights all three, and 0 or less lights none.
		int extraEnergyRefillsAmount = SingletonPersistent<GameManager>.Instance.playerStats.extraEnergyRefills;

		energyDot1.SetActive(false);
		energyDot2.SetActive(false);
		energyDot3.SetActive(false);

		if (extraEnergyRefillsAmount >= 1)
			energyDot1.SetActive(true);
		if (extraEnergyRefillsAmount >= 2)
			energyDot2.SetActive(true);
		if (extraEnergyRefillsAmount >= 3)
			energyDot3.SetActive(true);
	}

	public void ShowEnergyTimers(bool show)
	{
		// The timers appear only if the "EnergyTimeShown" preference holds a positive int; without
		// it both labels are hidden whatever show says.
		if (PlayerPrefs.HasKey("EnergyTimeShown") && PlayerPrefs.GetInt("EnergyTimeShown") > 0)
		{
			showingEnergyTimers = show;

			questEnergyTimeGameObject.SetActive(show);
			battleEnergyTimeGameObject.SetActive(show);
		}
		else
		{
			showingEnergyTimers = false;

			questEnergyTimeGameObject.SetActive(false);
			battleEnergyTimeGameObject.SetActive(false);
		}
	}

	public void SpinCandyIcon(int _coinsToAdd, float _coinAnimationSpeed)
	{
		// Spin length grows with the coin count, e.g. 50 coins at speed 100 gives 0.5 + 0.2 = 0.7
		// s and a z amount of 0.7 * -600 / 360 ≈ -1.17, which iTween's RotateBy treats as turns of
		// 360 degrees.
		float animationTimeMax = _coinsToAdd / _coinAnimationSpeed + extraSpinTime;
        float degreeValue = animationTimeMax * -baseSpinDegrees / 360f;
		iTween.RotateBy(coinsImageToSpin, iTween.Hash("z", degreeValue, "time", animationTimeMax, "easetype", iTween.EaseType.easeOutSine));
	}

	public void RefreshHUD(bool updateCircularBars = false)
	{
		// Texts are always rewritten here, while the two bars are animated only when
		// updateCircularBars is true.
		gemText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentGems.ToString();
		coinsText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentCoins.ToString();
		// A negative quest energy is shown as 0.
		questEnergyText.text = Mathf.Max(0, SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy).ToString();
		playerLevelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();

		if (updateCircularBars)
			SetCircularBarsToPlayerStats();

		RefreshPVPEnergy();
		UpdateBattleDots();
		UpdateExtraEnergyDots();
	}

	/// <summary>
	/// Same refresh as RefreshHUD without the texts, but the circular bars are always brought to
	/// playerStats.
	/// </summary>
	public void TimedEnergyRefill()
	{
		SetCircularBarsToPlayerStats();
		RefreshPVPEnergy();
		UpdateBattleDots();
		UpdateExtraEnergyDots();
	}

	public void UpdateHUDValues()
	{
		// Only the two currency texts change; bars, level and energy are left as they are.
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		gemText.text = gm.playerStats.currentGems.ToString();
		coinsText.text = gm.playerStats.currentCoins.ToString();
	}

	public void SetPlayerAvatar(Sprite sprite)
	{
		playerAvatarImage.sprite = sprite;
	}

	public void UpdateBattleDots()
	{
	}

	public void SetEnergyAndXPValues(int _currentEnergy, int _maxEnergy, int _currentXP, int _maxXP)
	{
		currentEnergy = _currentEnergy;
		maxEnergy = _maxEnergy;
		currentXP = _currentXP;
		maxXP = _maxXP;
	}

	/// <summary>
	/// Signs are added to the numbers, so 15 XP and 3 energy show "+15" and "-3".
	/// </summary>
	public void DisplayFeedbackBubbles(int xpGained, int energySpent, Action onComplete = null)
    {
        if (onComplete != null)
            onCircularBarsAnimationComplete = onComplete;

        expFeedbackBubble.StartAnimation("+" + xpGained);
        energyFeedbackBubble.StartAnimation("-" + energySpent);
    }

	/// <summary>
	/// Works from the cached counts, not playerStats: with currentEnergy 10, maxEnergy 20 and
	/// energySpent 4 the cache becomes 6 and the target fill 0.3; XP works the same way against
	/// maxXP.
	/// </summary>
	public void UpdateCircularBars(int energySpent, int xpGained, bool showFeedbackBubbles, Action onComplete = null)
	{
		if (showFeedbackBubbles)
			DisplayFeedbackBubbles(xpGained, energySpent, onComplete);
		else if (onComplete != null)
			onCircularBarsAnimationComplete = onComplete;

		// Start values come from the images, not the cache, so a new animation starts from what is
		// on screen even if an earlier one is still running.
		float prevEnergy = flatEnergyBar.fillAmount;
		float prevXp = circularXPFill.fillAmount;

		bool needsToAdjustBars = false;

		float fillAmount = 0;
		currentEnergy -= energySpent;

		fillAmount = (float)currentEnergy / (float)maxEnergy;

		if (fillAmount != prevEnergy)
			needsToAdjustBars = true;

		currentXP += xpGained;

		float xpAmount = 0;
		xpAmount = (float)currentXP / (float)maxXP;

		if (xpAmount != prevXp)
			needsToAdjustBars = true;

		// If neither fill would change, the pending callback fires at once instead of after an
		// animation.
		if (needsToAdjustBars)
			StartCoroutine(AnimateCircularBars(fillAmount, xpAmount, prevEnergy, prevXp));
		else
			CircularBarsAnimationComplete();
	}

	/// <summary>
	/// Animates energy to full and XP to empty without changing the cached counts or playerStats;
	/// the PvP strip is refreshed at once, not after the animation.
	/// </summary>
	public void ResetCircularBars(Action onComplete = null)
	{
		if (onComplete != null)
			onCircularBarsAnimationComplete = onComplete;

		float prevEnergy = flatEnergyBar.fillAmount;
		float prevXP = circularXPFill.fillAmount;

		StartCoroutine(AnimateCircularBars(1, 0, prevEnergy, prevXP));

		RefreshPVPEnergy();
	}

	public void SetPlayerLevelText()
	{
        playerLevelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();
    }

	/// <summary>
	/// Unlike UpdateCircularBars, nothing is fired when neither fill changes, so a pending callback
	/// stays stored until a later animation ends.
	/// </summary>
	public void SetCircularBarsToPlayerStats()
	{
		float prevEnergy = flatEnergyBar.fillAmount;
		float prevXp = circularXPFill.fillAmount;

		bool needsToAdjustBars = false;

		float fillAmount = 0;
		currentEnergy = SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy;

		fillAmount = (float)SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy / (float)SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy;

		if (fillAmount != prevEnergy)
			needsToAdjustBars = true;

		currentXP = SingletonPersistent<GameManager>.Instance.playerStats.currentExperience;

		float xpAmount = 0;
		// The XP share uses the xpToNextLevel entry of playerLevels at the current level, so that
		// list needs an entry for every reachable level.
		xpAmount = (float)SingletonPersistent<GameManager>.Instance.playerStats.currentExperience / (float)SingletonPersistent<GameManager>.Instance.playerLevels[SingletonPersistent<GameManager>.Instance.playerStats.currentLevel].xpToNextLevel;

		if (xpAmount != prevXp)
			needsToAdjustBars = true;

		if (needsToAdjustBars)
			StartCoroutine(AnimateCircularBars(fillAmount, xpAmount, prevEnergy, prevXp));
	}

	/// <summary>
	/// Each frame sets fill = prev - curve(t) * (prev - new); with prev 0.8, new 0.3 and curve
	/// value 0.5 that is 0.8 - 0.25 = 0.55.
	/// </summary>
	IEnumerator AnimateCircularBars(float newEnergy, float newXp, float prevEnergy, float prevXp)
	{
		float t = 0f;

		float differenceEnergy = prevEnergy - newEnergy;
		float differenceXp = prevXp - newXp;

		bool animationComplete = false;

		while (!animationComplete)
		{
			// On the frame t passes the last key it is clamped to that key's time, so the final
			// frame draws the curve's end value before the loop exits.
			if (t > barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time)
			{
				t = barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time;
				animationComplete = true;
			}

			float energyReduction = barSpeedCurve.Evaluate(t) * differenceEnergy;
			float xpReduction = barSpeedCurve.Evaluate(t) * differenceXp;

			// Fills are capped at 1 so an XP share above 1 still draws a full circle.
			flatEnergyBar.fillAmount = Mathf.Min(1, prevEnergy - energyReduction);
			circularXPFill.fillAmount = Mathf.Min(1, prevXp - xpReduction);

			t += Time.deltaTime;

			yield return null;
		}

		// The callback runs only after the final frame has been drawn.
		CircularBarsAnimationComplete();

		yield return null;
	}

	private void CircularBarsAnimationComplete()
	{
		// Cleared after the call so each callback runs at most once; one stored from inside the
		// callback is cleared as well.
		if (onCircularBarsAnimationComplete != null)
		{
			onCircularBarsAnimationComplete();
			onCircularBarsAnimationComplete = null;
		}
	}
	
	public void ShowHUD(bool show)
	{
		// Showing refreshes the texts and PvP strip but not the circular bars.
		hudPanel.SetActive(show);
        
		if (show)
			RefreshHUD();
	}

	public void ForceHideBubbles()
    {
		energyFeedbackBubble.ForceStopAnimation();
		expFeedbackBubble.ForceStopAnimation();
		
    }

	public void ShowPlayerAvatarHUD(bool show)
	{
		hudPlayerAvatarPanel.SetActive(show);
	}

	public void ShowCurrencies(bool show)
	{
		currenciesTransform.SetActive(show);
	}

	// BUTTON CALLBACKS

	public void BuyGemsButtonTapped()
	{
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreFishheads, true);
	}

	public void BuyCoinsButtonTapped()
	{
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCandies, true);
	}

	public void PlayerProfilePressed()
	{
		// The profile screen opens only while the home panel is active; presses from other screens
		// do nothing.
		if (Singleton<HomeScreenUIManager>.Instance.homePanel.activeSelf)
		{
            Singleton<CustomizeProfileScreenUIManager>.Instance.ShowCustomizeProfileScreenPanel(true);

			
			SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_profile_screen");
		}
	}

	//ENERGY BARS

	// PVP Energy
	[Header("Energies")]
	public GameObject pvpEnergyLayer;
	public Image[] pvpBars;
	public Sprite pvpRightSingleBarSprite;
	public Sprite pvpRightBarSprite;
	public Sprite pvpMidYellowBarSprite;
	public Sprite pvpMidOrangeBarSprite;
	public Sprite pvpLeftYellowBarSprite;
	public Sprite pvpLeftOrangeBarSprite;
	/// <summary>
	/// Count of PvP segments; pvpBars needs at least this many images.
	/// </summary>
	private int totalNumberOfPVPBars = 10;

	public void RefreshPVPEnergy()
	{
		// Partial energy is floored, so 7.9 lights 7 segments.
		int currentBars = Mathf.FloorToInt(SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy);
		if (currentBars == totalNumberOfPVPBars)
		{
			// A full strip needs no disabling since every segment is then enabled.
			PVPBarsSetSprites(totalNumberOfPVPBars);
			PVPBarsEnableAndSetToNativeSize(totalNumberOfPVPBars);
		}
		else if (currentBars == 0)
		{
			PVPBarsAllDisabled();
		}
		else
		{
			// Segments past the count are disabled before the first ones are enabled, e.g. 4
			// disables indices 4 to 9 and enables 0 to 3.
			PVPBarsDiabler(currentBars);
			PVPBarsSetSprites(currentBars);
			PVPBarsEnableAndSetToNativeSize(currentBars);
		}
	}

	private void PVPBarsAllDisabled()
	{
		for (int i = 0; i < totalNumberOfPVPBars; i++)
		{
			pvpBars[i].enabled = false;
		}
	}

	private void PVPBarsDiabler(int _numOfBarsToDisable)
	{
		for (int i = _numOfBarsToDisable; i < totalNumberOfPVPBars; i++)
		{
			pvpBars[i].enabled = false;
		}
	}

	/// <summary>
	/// Index 0 is the right end, the last index the left end, and the middle alternates yellow at
	/// odd and orange at even indices, with the left end matching its index's parity: 5 segments
	/// give right, yellow, orange, yellow, left orange.
	/// </summary>
	private void PVPBarsSetSprites(int _barsToSetSpritesFor)
	{
		if (_barsToSetSpritesFor == 1)
		{
			pvpBars[0].sprite = pvpRightSingleBarSprite;
		}
		else
		{
			pvpBars[0].sprite = pvpRightBarSprite;

			if (_barsToSetSpritesFor == 2)
			{
				pvpBars[1].sprite = pvpLeftYellowBarSprite;
			}
			else
			{
				
				int maxNumber = _barsToSetSpritesFor -1;
				for (int i = 1; i < maxNumber; i++)
				{
					if(i%2 != 0)
					{
						pvpBars[i].sprite = pvpMidYellowBarSprite;
					}
					else
					{
						pvpBars[i].sprite = pvpMidOrangeBarSprite;
					}
				}
				if(maxNumber%2 != 0)
				{
					pvpBars[maxNumber].sprite = pvpLeftYellowBarSprite;
				}
				else
				{
					pvpBars[maxNumber].sprite = pvpLeftOrangeBarSprite;
				}
			}
		}
	}

	/// <summary>
	/// SetNativeSize follows the sprite swap so each segment takes the pixel size of its new
	/// sprite.
	/// </summary>
	private void PVPBarsEnableAndSetToNativeSize(int _numOfBarsToEnableAndSet)
	{
		for (int i = 0; i < _numOfBarsToEnableAndSet; i++)
		{
			pvpBars[i].enabled = true;
			pvpBars[i].SetNativeSize();
		}
	}
}
