/*
 * Pages through the event results stored on GameManager, one per Next press, showing the event
 * type, player name, score and reward. Showing starts at index 0 and shows the reward twirl only
 * when results exist. When the list runs out, or filling in a result throws, the results are
 * cleared and the UI returns Home.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventResultsScreenUIManager : Singleton<EventResultsScreenUIManager>
{
    [Header("Panel Objects")]
    public GameObject eventResultsPanel;
    
    public Text eventTypeText;
    public EventRewardListItem rewardItem;

    /// <summary>
    /// Index into GameManager's currentEventResults for the result now on screen.
    /// </summary>
    int currentResultShowing;

    public void ShowEventResults(bool show)
    {
        eventResultsPanel.SetActive(show);

        if (show)
        {
            if (SingletonPersistent<GameManager>.Instance.currentEventResults != null && SingletonPersistent<GameManager>.Instance.currentEventResults.Length > 0)
            {
                currentResultShowing = 0;

                PopulateResult();
                RewardTwirlManager.Instance.ShowRewardTwirl(show);
            }
        }
        else
        {
            RewardTwirlManager.Instance.ShowRewardTwirl(show);
        }
    }

    void PopulateResult()
    {
        //Get tier data for the tier recevied
        EventReward eventReward = SingletonPersistent<GameManager>.Instance.eventRewards[SingletonPersistent<GameManager>.Instance.currentEventResults[currentResultShowing].rewardID];

        // Event types other than Daily and Weekly leave the previous text in place.
        if (eventReward.eventType == EventTypes.Daily)
        {
            eventTypeText.text = "Daily";
        }
        else if (eventReward.eventType == EventTypes.Weekly)
        {
            eventTypeText.text = "Weekly";
        }

        rewardItem.nameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
        rewardItem.pointsTillNextTierText.text = SingletonPersistent<GameManager>.Instance.currentEventResults[currentResultShowing].score.ToString();

        EventScreenUIManager.Instance.SetRewardTextAndImage(eventReward, eventReward.eventType, rewardItem);
    }

    public void NextButtonPressed()
    {
        // Advances only if a next entry exists; for example, with 3 results, showing index 1 moves
        // to 2, and showing index 2 goes Home.
        if(SingletonPersistent<GameManager>.Instance.currentEventResults != null 
            && SingletonPersistent<GameManager>.Instance.currentEventResults.Length > currentResultShowing + 1)
        {
            try
            {
                currentResultShowing++;
                PopulateResult();
            }
            catch
            {
                // Any exception while filling in the next result abandons the rest and returns
                // Home with the results cleared.
                SingletonPersistent<GameManager>.Instance.currentEventResults = null;
                UIManager.Instance.ChangeUIState(UIStateType.Home, true, true, null);
            }
        }
        else
        {
            SingletonPersistent<GameManager>.Instance.currentEventResults = null;
            UIManager.Instance.ChangeUIState(UIStateType.Home, true, true, null);
        }
    }
}
