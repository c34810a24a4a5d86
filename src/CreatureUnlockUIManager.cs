/*
 * Shows the creature unlock panel, together with the reward twirl, for a given card or, when none
 * is given, for the game's newly unlocked creature. A completion callback passed on show runs once
 * when the panel is hidden.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CreatureUnlockUIManager : Singleton<CreatureUnlockUIManager> {

    public GameObject creatureUnlockPanel;
    public Image creatureImage;
    public Text creatureLevel;
    public Text creatureName;
    public Button deckBuilderButton;

    private System.Action onCloseScreen;

    public void ShowCreatureUnlockPanel(bool show, Card creature = null, System.Action onComplete = null)
    {
        // A null onComplete leaves any earlier callback in place.
        if (onComplete != null)
        {
            onCloseScreen = onComplete;
        }

        if (creature == null)
        {
            if (show)
            {
                if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked != null)
                {
                    creature = SingletonPersistent<GameManager>.Instance.newCreatureUnlocked;
                }
                else
                {
                    // When no card is given and none has been unlocked, the panel is not shown at
                    // all.
                    return;
                }
            }
        }

        creatureUnlockPanel.SetActive(show);
        Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(show);

        if (show)
        {
            creatureName.text = creature.cardName;
            creatureImage.sprite = Resources.Load<Sprite>("CardImages/" + creature.fileName + "_512");
        }
        else
        {            
            creatureUnlockPanel.SetActive(false);
            // The card image loaded from Resources on show is unloaded on hide.
            Resources.UnloadAsset(creatureImage.sprite);

            if (onCloseScreen != null)
            {                
                onCloseScreen();
                // The callback is cleared after it runs, so it fires only once.
                onCloseScreen = null;
            }
        }
    }

	public void CreatureUnlockBackButtonPressed ()
	{
        Singleton<UIManager>.Instance.ReturnToPreviousUIState();		
	}

    public void DeckBuilderButtonPressed()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);
        StartCoroutine(SetDeckBuilderToCreatureTab());
    }

    IEnumerator SetDeckBuilderToCreatureTab()
    {
        // Waits for the end of the frame so that the state change is done before the creatures tab
        // is chosen.
        yield return new WaitForEndOfFrame();
        Singleton<DeckBuilderUIManager>.Instance.CreaturesTabPressed();
    }
}
