/*
 * Manages the map screen's panel, pagination dots and PVP button; the back button returns to the
 * Home state, and the PVP button opens the PVP creature screen for selectedCreatureID.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapUIManager : Singleton<MapUIManager>
{
	public GameObject mapPanel;

    public GameObject mapMainCamera;

    public PaginationDotView pagination;

    public RectTransform lockIcon;

    [HeaderAttribute("PVP Button Details")]
    public Text pvpButtonCreatureText;
    public Image pvpButtonCreatureImage;
    public Image pvpButtonCreatureEyeImage;
    public Image[] pvpButtonKeys;

    private int selectedCreatureID;

    void Awake()
    {
        // Falls back to the map manager's camera object when none is assigned in the Inspector.
        if (mapMainCamera == null)
            mapMainCamera = Singleton<MapManager>.Instance.camTransform.gameObject;
    }

	public void ShowMapScreen(bool show)
	{
		mapPanel.SetActive(show);
		if(show)
		{
		}
	}

	public void BackButtonPressed()
	{
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
	}

	public void InitPagination(int creatureCount)
	{
		pagination.InitWithDotCount(creatureCount);
	}

	public void PVPBattleButtonPressed()
	{
        // A missing or empty character deck makes the button do nothing.
        if (SingletonPersistent<GameManager>.Instance.currentCharacterDeck == null || SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length == 0)
        {
            return;
        }

        // Needs both a server connection and an authenticated user; otherwise the press is ignored
        // without a message.
        if (SingletonPersistent<GameManager>.Instance.ConnectedToServer && SingletonPersistent<GameManager>.Instance.UserAuthenticated)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true, selectedCreatureID);
        }
    }

    public void SetPvpCreature(int creatureID)
    {
    }
}
