/*
 * Shows one quest on a journey map: it stores the quest ID, dims itself for quests after the
 * player's current quest and shows full for the current or earlier ones, and asks the map manager
 * to select its quest when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class JourneyMapDot : MonoBehaviour
{
    public Button myButton;
    public Image myDotImage;

    /// <summary>
    /// -1 means no quest assigned; such a dot ignores presses and reports -1 from GetQuestNumber.
    /// </summary>
    private int dotQuestNumber = -1;
    private bool isClickable = false;

    public void AssignQuestID(int questID)
    {
        dotQuestNumber = questID;
        int localLatestQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
        if (dotQuestNumber > localLatestQuest)
        {
            SetDotColor(false);
        }
        else if (dotQuestNumber == localLatestQuest)
        {
            SetDotColor(true);
        }
        else if (dotQuestNumber < localLatestQuest)
        {
            SetDotColor(true);
        }
    }

    public void AssignLastDot(bool allComplete)
    {
        if (allComplete)
        {
            SetDotColor(true);
        }
        else
        {
            SetDotColor(false);
        }
    }

    public int GetQuestNumber()
    {
        return dotQuestNumber;
    }

    public void SetDotColor(bool isActiveColor)
    {
        if (isActiveColor)
        {
            // Active is opaque white; inactive keeps the white tint but drops alpha to 0.32.
            myDotImage.color = new Color(1, 1, 1, 1);
        }
        else
        {
            myDotImage.color = new Color(1, 1, 1, 0.32f);
        }
    }

    //Dot Button pressed
    public void MapDotPressed()
    {
        Debug.Log("Map ID Pressed : " + dotQuestNumber);
        if (dotQuestNumber == -1)
        {
            return;
        }

        //Create quest or load quest with ID
        Singleton<MapManager>.Instance.QuestNodeSelected(dotQuestNumber);
    }
}
