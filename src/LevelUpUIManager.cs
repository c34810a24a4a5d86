/*
 * Shows and hides the level-up layer. Showing plays the level-up sound, shows feedback bubbles and
 * writes the level, max quest energy and deck capacity for that level. Hiding resets the HUD's
 * circular bars and runs the stored completion callback once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpUIManager : Singleton<LevelUpUIManager>
{
    public GameObject levelUpLayer;

    //Stat Texts
    public Text levelText;
    public Text energyText;
    public Text capText;

    //Callback
    private Action onCompleteLevelUp;

    public void ShowLevelUpScreen(bool show, Action onComplete = null)
    {
        // Only a non-null callback replaces the stored one, so showing again without one keeps the
        // earlier callback.
        if (onComplete != null)
        {
            onCompleteLevelUp = onComplete;
        }

        levelUpLayer.SetActive(show);
        // Both bubble values use quest index Mathf.Min(currentQuest, quests.Length - 1); with 5
        // quests and currentQuest 7 the index is 4.
        if (show)
        {
            SingletonPersistent<AudioManager>.Instance.playerLevelUp.Play();

            // Both bubble values come from the energy cost of the current quest, the last one once
            // every quest is done.
            Singleton<HUDUIManager>.Instance.DisplayFeedbackBubbles(SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length - 1)].QuestEnergyCost,
                                                                     SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length - 1)].QuestEnergyCost,
                                                                     null);
            levelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();
            energyText.text = SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy.ToString();
            capText.text = SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel).ToString();
        }
        else //When UI is closed
        {
            Singleton<HUDUIManager>.Instance.ResetCircularBars(null);

            //If callback is present, call the callback, and then nullify it after that
            if (onCompleteLevelUp != null)
            {
                // Cleared after invoking, so a later close without a new callback runs nothing.
                onCompleteLevelUp.Invoke();
                onCompleteLevelUp = null;
            }
        }
    }

    public void ContinueButtonClicked()
    {
        // Closing from the button goes through the hide path, which runs any stored callback.
        ShowLevelUpScreen(false);
    }
}
