/*
 * Shows and hides the energy refill panel for a given battle type, counts down the time until
 * energy refills, and lets the player spend hard currency on one or four refills.
 * ShowEnergyRefillUI records the battle type and seeds secondsToRecover from GameManager. While
 * the panel is active, Update re-reads the matching GameManager countdown each frame and writes it
 * as hours, minutes and seconds. Purchases go through a confirm panel: ToggleSpendConfirmPanel
 * stores the refill type, and ConfirmYesButtonPressed sends it to the one-refill or four-refill
 * purchase. Each purchase either asks GameManager for it behind a loading screen or opens a
 * not-enough-currency popup sized to the shortfall.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PlayerIOClient;

public class EnergyRefillUIManager : Singleton<EnergyRefillUIManager>
{
    public GameObject energyRefillPanel;

    /// <summary>
    /// Popup anchor for the single-refill button; the four-refill button has its own anchor below,
    /// so each popup opens next to the button that raised it.
    /// </summary>
    public Transform notEnoughCurrencyAnchor;
    public Transform notEnoughCurrencyAnchorFourEnergy;
    public Text myRubiesText;

    public GameObject rubyUseBlocker;
    public GameObject spendConfirmPanel;

    private bool refillQuestEnergy;
    private bool refillPVPEnergy;

    public Image factionBottle;

    public Text recoversInText;
    public Text refillNowText;
    public Text timeTillRefill;
    public Text displayFishheadCostForRefill;

    //Timer Counter Texts
    public Text timeCounterHoursText;
    public Text timeCounterMinutesText;
    public Text timeCounterSecondsText;

    [Header("Poison Sprites")]
    public Image miseryPoison;
    public Image mayhemPoison;
    public Image mischiefPoison;

    [Header("Timers")]
    public AnimationCurve drinkTime;

    /// <summary>
    /// Seeded in ShowEnergyRefillUI. Update only refreshes it while it is above zero, so once it
    /// reaches zero the counter reads 00:00:00 until the panel is opened again.
    /// </summary>
    private float secondsToRecover;
    private TimeSpan timeToRecover;

    private BattleType currentBattleType;

    public bool refilledEnergy;

    /// <summary>
    /// Written by ToggleSpendConfirmPanel and read by ConfirmYesButtonPressed to pick which
    /// purchase to run.
    /// </summary>
    private RefillType refillTypeSelected;

    void Update ()
    {
        if (energyRefillPanel.activeSelf)
        {
            if (secondsToRecover > 0)
            {
                // Any type other than QuestBattle reads the PVP countdown here.
                // ShowEnergyRefillUI, however, only seeds a PVP value for PVPCreatureBattle and
                // PVPEventBattle, and seeds 0 for other types, which keeps this branch from
                // running.
                if (currentBattleType == BattleType.QuestBattle)
                {
                    secondsToRecover = SingletonPersistent<GameManager>.Instance.secondsUntilQuestEnergyRefill;
                }
                else
                {
                    secondsToRecover = SingletonPersistent<GameManager>.Instance.secondsUntilPVPEnergyRefill;
                }

                // The cast drops fractional seconds, and TimeSpan normalizes the total; for
                // example, 3725 seconds gives 1 hour, 2 minutes and 5 seconds. Hours is only the
                // hours component, so a full day or more loses its days.
                timeToRecover = new TimeSpan(0, 0, (int)secondsToRecover);

                // The "00" format pads each part to two digits, so 5 shows as 05.
                timeCounterHoursText.text = timeToRecover.Hours.ToString("00");
                timeCounterMinutesText.text = timeToRecover.Minutes.ToString("00");
                timeCounterSecondsText.text = timeToRecover.Seconds.ToString("00");
            }
            else
            {
                timeCounterHoursText.text = "00";
                timeCounterMinutesText.text = "00";
                timeCounterSecondsText.text = "00";
            }
        }
    }

    public void ShowEnergyRefillUI(bool show, BattleType typeOfBattle)
    {
        // Stored even when hiding, so the purchase and back handlers use the battle type of the
        // last call.
        currentBattleType = typeOfBattle;
        energyRefillPanel.SetActive(show);

        if (show)
        {
            if (currentBattleType == BattleType.QuestBattle)
            {
                SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_quest_no_energy");
            }

            //The seconds left to recover is different per battle type
            secondsToRecover = 0;

            if (currentBattleType == BattleType.PVPCreatureBattle || currentBattleType == BattleType.PVPEventBattle)
            {
                secondsToRecover = SingletonPersistent<GameManager>.Instance.secondsUntilPVPEnergyRefill;
            }
            else if (currentBattleType == BattleType.QuestBattle)
            {
                secondsToRecover = SingletonPersistent<GameManager>.Instance.secondsUntilQuestEnergyRefill;
            }

            //Set Text
            recoversInText.text = I2.Loc.ScriptLocalization.Get("mRecoversIn");
            refillNowText.text = I2.Loc.ScriptLocalization.Get("mRefillNow");
            // Only the single-refill cost is written here.
            displayFishheadCostForRefill.text = SingletonPersistent<GameManager>.Instance.energyRubyCost.ToString();

            //Force dismissal of the player idle bubbles
            HUDUIManager.Instance.ForceHideBubbles();
        }
        else
        {
            // Closing the confirm panel keeps it in step with ToggleSpendConfirmPanel, which flips
            // activeSelf, so the next toggle opens it instead of closing it.
            spendConfirmPanel.SetActive(false);
        }
    }

    public void SpendRubiesButtonPressed()
    {
        // Having exactly the cost counts as enough.
        if (SingletonPersistent<GameManager>.Instance.playerStats.currentGems >= SingletonPersistent<GameManager>.Instance.energyRubyCost)
        {
            LoadingScreenUIManager.Instance.Loading(true);
            //after confirming the purchase
            SingletonPersistent<GameManager>.Instance.RequestEnergyPurchase(currentBattleType, false);
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("spend_hard_currency", "Fishheads spent " + SingletonPersistent<GameManager>.Instance.energyRubyCost.ToString(), "Refill energy to full");
        }
        else
        {
            //Show Not Enough Ruby Popup
            int fishheadsToBuyPopUp = SingletonPersistent<GameManager>.Instance.energyRubyCost - SingletonPersistent<GameManager>.Instance.playerStats.currentGems;

            NotEnoughCurrencyPopupManager.Instance.ShowNotEnoughCurrencyPopup(true, fishheadsToBuyPopUp, InGameCurrency.Hard, notEnoughCurrencyAnchor);
        }
    }

    public void BuyFourRefillsButtonPressed()
    {
        if (SingletonPersistent<GameManager>.Instance.playerStats.currentGems >= SingletonPersistent<GameManager>.Instance.fourEnergyRubyCost)
        {
            LoadingScreenUIManager.Instance.Loading(true);
            //after confirming the purchase
            SingletonPersistent<GameManager>.Instance.RequestEnergyPurchase(currentBattleType, true);
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("spend_hard_currency", "Fishheads spent " + SingletonPersistent<GameManager>.Instance.fourEnergyRubyCost.ToString(), "Four energies bought");
        }
        else
        {
            //Show Not Enough Ruby Popup
            int fishheadsToBuyPopUp = SingletonPersistent<GameManager>.Instance.fourEnergyRubyCost - SingletonPersistent<GameManager>.Instance.playerStats.currentGems;

            NotEnoughCurrencyPopupManager.Instance.ShowNotEnoughCurrencyPopup(true, fishheadsToBuyPopUp, InGameCurrency.Hard, notEnoughCurrencyAnchorFourEnergy);
        }
    }

    public void ToggleSpendConfirmPanel(int refillId = -1)
    {
        spendConfirmPanel.SetActive(!spendConfirmPanel.activeSelf);

        if (spendConfirmPanel.activeSelf)
        {
            // The integer id is cast straight to RefillType, so button ids must match the enum
            // values. An id that matches neither OneRefill nor FourRefills, such as the default
            // -1, ends in the error log in ConfirmYesButtonPressed.
            refillTypeSelected = (RefillType)refillId;
        }
        else
        {
            refillTypeSelected = RefillType.None;
        }
    }

    public void ConfirmYesButtonPressed()
    {
        if (refillTypeSelected == RefillType.FourRefills)
        {
            BuyFourRefillsButtonPressed();
        }
        else if (refillTypeSelected == RefillType.OneRefill)
        {
            SpendRubiesButtonPressed();
        }
        else
        {
            Debug.LogError("Error. Can't determine which type of Refill Bottle bought. Check EnergyRefillUIManager.");
        }
    }

    public void BackButtonPressed()
    {
        // A quest battle returns to the quest path; every other battle type goes back to whatever
        // UI state came before.
        if (currentBattleType == BattleType.QuestBattle)
        {
            UIManager.Instance.ChangeUIState(UIStateType.QuestPath, true, true, null);
        }
        else
        {
            UIManager.Instance.ReturnToPreviousUIState();
        }
    }
}
