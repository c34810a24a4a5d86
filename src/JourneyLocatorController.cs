using UnityEngine;

public class JourneyLocatorController : MonoBehaviour
{
    /// <summary>
    /// Guide Arrow Panel that contains the arrow and the message panel
    /// </summary>
    public GameObject guideArrowPanel;

    /// <summary>
    /// The guide arrow is only ever switched on here, while the first star-guide step is still
    /// pending.
    /// </summary>
    public void OnEnable()
    {
        if(Singleton<PVPCreatureScreenUIManager>.Instance.doStarFirstStepTriggerOne)
        {
            guideArrowPanel.SetActive(true);
        }
    }

    public void OnPress() //load latest quest
    {
        // Opens the player's current quest regardless of which creature map the locator belongs
        // to.
        int latestQuestNumber = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
        Debug.Log("Load latest quest " + latestQuestNumber);
        Singleton<MapManager>.Instance.QuestNodeSelected(latestQuestNumber);

        //Turns of the Start Guide when it's still active
        if (Singleton<PVPCreatureScreenUIManager>.Instance.doStarFirstStepTriggerOne)
        {
            Singleton<PVPCreatureScreenUIManager>.Instance.SetStarPartOneTriggerOneToFalse();
        }
    }
}
