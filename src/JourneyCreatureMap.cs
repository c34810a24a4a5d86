/*
 * Fills one creature's journey map. AssignCreatureIndex sets the name and level and gives each of
 * that creature's quests to a map dot in order. It stretches and rotates each connecting path
 * between neighbouring dots, fills its slider from the player's current quest, and places a
 * locator on the path being played. The last dot and the creature image light up once the current
 * quest is past the creature's last quest. The spawned locator is kept in journeyLocatorBuffer and
 * destroyed in OnDisable, and the rescue and quest-loading handlers pass on to the PVP creature
 * screen and map managers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class JourneyCreatureMap : MonoBehaviour
{
    public Image creatureImage;
    public Text creatureNameText;
    public Text creatureLevelText;

    public GameObject journeyLocatorPrefab;
    /// <summary>
    /// The locator spawned for the path in progress; destroyed and cleared when this object is
    /// disabled.
    /// </summary>
    private GameObject journeyLocatorBuffer;

    /// <summary>
    /// connectingPaths[i] joins mapDots[i] to mapDots[i + 1], so mapDots needs at least one more
    /// entry than connectingPaths.
    /// </summary>
    public List<RectTransform> connectingPaths;
    public List<JourneyMapDot> mapDots;

    private int creatureCardAssigned;

    private int creatureIndex = 0;
    /// <summary>
    /// True once any quest belongs to this creature; both rescue handlers do nothing while it is
    /// false.
    /// </summary>
    private bool creatureAvailable = false;

    public GameObject rescueNotification;
    public Text rescueNotificationText;

    // Use this for initialization
    void Start()
    {
    }

    void OnDisable()
    {
        if (journeyLocatorBuffer != null)
        {
            Destroy(journeyLocatorBuffer);
            journeyLocatorBuffer = null;
        }
    }

    public void AssignCreatureIndex(int index)
    {
        creatureIndex = index;
        creatureNameText.text = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[index].cardName;
        Card deckCreatureCard = SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPlayerDeck(index);

        Quest[] quests = SingletonPersistent<GameManager>.Instance.quests;
        // dotIndex walks mapDots in quest-array order; lastQuestID ends as the ID of the last
        // matching quest placed, or -1 if none matched.
        int dotIndex = 0;
        int lastQuestID = -1;
        creatureAvailable = false;
        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i].QuestCreatureID == creatureIndex)
            {
                mapDots[dotIndex].AssignQuestID(quests[i].QuestID);
                dotIndex++;
                creatureAvailable = true;
                lastQuestID = quests[i].QuestID;
                // Stops at Count - 1, so the last dot never gets a quest and is lit separately
                // below; with 4 dots, at most 3 quests are placed.
                if (dotIndex >= mapDots.Count - 1)
                {
                    break;
                }
            }
        }

        CanvasScaler scaler = SingletonPersistent<GameManager>.Instance.canvasScaler;
        var scale = scaler.referenceResolution;
        for (int i = 0; i < connectingPaths.Count; i++)
        {
            var dif = mapDots[i + 1].transform.position - mapDots[i].transform.position;
            // This reduces to scale.y / Screen.height and turns the gap between dot positions into
            // reference-resolution units; e.g. reference height 1920 on a 960-pixel-high screen
            // gives 2, so a 100-unit gap makes a 200-wide path.
            var widthUnit = (1f/(Screen.width/scale.x)) * (((float)Screen.width / (float)Screen.height) / (scale.x / scale.y));
            connectingPaths[i].sizeDelta = new Vector2(dif.magnitude * widthUnit, 12f);
            connectingPaths[i].pivot = new Vector2(0, 0.5f);
            connectingPaths[i].transform.position = mapDots[i].transform.position;
            var angle = Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
            connectingPaths[i].transform.rotation = Quaternion.Euler(0, 0, angle);

            //progress of the creature on the path
            Slider progressSlider = connectingPaths[i].GetComponent<Slider>();
            // A dot never given a quest reports -1, so it takes the first branch whenever
            // currentQuest is 0 or more.
            int questCardNumber = mapDots[i].GetComponent<JourneyMapDot>().GetQuestNumber();
            if (SingletonPersistent<GameManager>.Instance.playerStats.currentQuest > questCardNumber)
            {
                progressSlider.value = 1;
            }
            else if (SingletonPersistent<GameManager>.Instance.playerStats.currentQuest < questCardNumber)
            {
                progressSlider.value = 0;
            }
            else if (SingletonPersistent<GameManager>.Instance.playerStats.currentQuest == questCardNumber && questCardNumber != -1)
            {
                // Example: 3 area cards killed of a total of 10 gives 0.3, and the locator is
                // placed 30% of the way from this dot to the next.
                progressSlider.value = (float)SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled / SingletonPersistent<GameManager>.Instance.quests[questCardNumber].QuestAreaCardTotal;

                RectTransform localStart = mapDots[i].GetComponent<RectTransform>();
                RectTransform localEnd = mapDots[i + 1].GetComponent<RectTransform>();
                SpawnJourneyLocatorAt(localStart, localEnd, progressSlider.value);
            }
        }

        int latestQuestID = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
        // True when the player is past the creature's last quest; with no matching quests
        // lastQuestID is -1, so any current quest of 0 or more counts.
        if (latestQuestID > lastQuestID)
        {
            mapDots[mapDots.Count - 1].SetDotColor(true);
            ShowCreatureImage(true);
        }
        else
        {
            mapDots[mapDots.Count - 1].SetDotColor(false);
            ShowCreatureImage(false);
        }

        // A creature not found in the player's deck is shown as level 1.
        if (deckCreatureCard == null)
        {
            creatureLevelText.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + 1;
        }
        else
        {
            creatureLevelText.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + deckCreatureCard.level;
        }

        ShowRescueButtonNotification();
    }

    void SpawnJourneyLocatorAt(RectTransform startPoint, RectTransform endPoint, float progress)
    {
        // Linear interpolation in anchored space; start (0,0), end (100,0) and progress 0.3 give
        // (30,0).
        Vector2 localPoint = (endPoint.anchoredPosition - startPoint.anchoredPosition) * progress + startPoint.anchoredPosition;

        journeyLocatorBuffer = Instantiate(journeyLocatorPrefab, localPoint, Quaternion.identity);
        // SetParent keeps the world transform by default, which changes local scale under a scaled
        // canvas, so the prefab's local scale is saved and put back after reparenting.
        Vector3 scale = journeyLocatorBuffer.transform.localScale; //restore local scale

        journeyLocatorBuffer.transform.SetParent(transform);
        journeyLocatorBuffer.transform.localScale = scale;
        // The point passed to Instantiate was used as a world position, so it is set again here as
        // the anchored position under the new parent.
        journeyLocatorBuffer.GetComponent<RectTransform>().anchoredPosition = localPoint;
    }

    public void RescueButtonPressed()
    {
        if (!creatureAvailable)
        {
            return;
        }

        Singleton<PVPCreatureScreenUIManager>.Instance.RescueButtonPressed();
    }

    /// <summary>
    /// To handle Livid's Star guide, when trigger one is still true, it means that we should
    /// disable them to stop the highlight on both the Keystone Star Guide and Rescue button
    /// </summary>
    public void LividRescueButtonPressed()
    {
        if (!creatureAvailable)
        {
            return;
        }

        if (Singleton<PVPCreatureScreenUIManager>.Instance.doStarSecondStepTriggerOne)
        {
            Singleton<PVPCreatureScreenUIManager>.Instance.SetStarPartTwoTriggerOneToFalse();
        }

        Singleton<PVPCreatureScreenUIManager>.Instance.RescueButtonPressed();
    }

    //load a quest from map if it has been unlocked
    public void LoadQuest(int questID)
    {
        // Quests up to and including the current one are open; with current quest 4, ID 4 loads
        // and ID 5 only logs a warning.
        if (questID <= SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
        {
            Singleton<MapManager>.Instance.ShowMap(true);
            Singleton<MapManager>.Instance.QuestNodeSelected(questID);
        }
        else
        {
            Debug.LogWarning("This quest hasn't been unlocked yet! Quest ID: " + questID);
        }
    }

    //show notification number of quests that this creature has available
    public void ShowRescueButtonNotification()
    {
        int creatureQuestsAvailable = SingletonPersistent<GameManager>.Instance.GetKeyStealersCountByCreatureID(creatureIndex);
        // No quests available hides the badge; otherwise it shows the count.
        if (creatureQuestsAvailable == 0)
        {
            rescueNotification.SetActive(false);
        }
        else
        {
            rescueNotification.SetActive(true);
            rescueNotificationText.text = creatureQuestsAvailable.ToString();
        }
    }

    //determines if creature picture from last quest is present or not
    public void ShowCreatureImage(bool show)
    {
        if (show)
        {
            creatureImage.gameObject.SetActive(true);
        }
        else
        {
            creatureImage.gameObject.SetActive(false);
        }
    }

    //determines if creature picture from last quest is fading in
    public void FadeInCreatureImage(bool show, float time)
    {
        if (show)
        {
            StartCoroutine(FadeInCreatureImage(time));
        }
        else
        {
            ShowCreatureImage(false);
        }
    }

    private System.Collections.IEnumerator FadeInCreatureImage(float time)
    {
        // Drops alpha to zero first so the image fades up from transparent even if it was already
        // showing.
        creatureImage.CrossFadeAlpha(0.0f, 0.01f, false);
        if (!creatureImage.gameObject.activeInHierarchy)
        {
            creatureImage.gameObject.SetActive(true);
        }
        creatureImage.CrossFadeAlpha(1.0f, time, false);
        // Keeps the coroutine alive until the cross-fade ends; nothing runs after the wait.
        yield return new WaitForSeconds(time + 0.01f);
    }
}
