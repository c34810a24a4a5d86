/*
 * Runs the help overlay: a screen's help button passes that screen's HelpBoxItemComponents array,
 * and one marker is spawned over each target element. Closing with the back button, or Escape in
 * the main gameplay scene, hides the panels, destroys the markers and, when the overlay was opened
 * from the deck builder or home screen, calls that screen's HelpOptionsButtonPressed. While
 * enabled it also listens for connection changes and sends the UI to Home on disconnect.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class HelpBoxUIManager : Singleton<HelpBoxUIManager>
{
	[Header("Main")]
	public GameObject helpBoxPanel;
	public GameObject helpBoxHolder;
	public GameObject helpBoxTextPanel;
	public Text helpBoxText;
	public GameObject helpBoxPrefab;

	[Header("Settings")]
	public int addToBoxPos = 20;
	public float textBoxTall = 120f;
	public float textBox1LineHeight = 50f;
	public float textBox1WordWidth = 60f;

	/// <summary>
	/// Null until the overlay is first shown; each show builds a new list.
	/// </summary>
	private List<GameObject> helpBoxesList;

	private bool cameFromDeckBuilder;
	private bool cameFromHomeScreen;

	// Use this for initialization
	void Start () 
	{

	}

	void OnEnable()
    {
        // Paired with OnDisable, so a disabled manager gets no connection events.
        GameManager.onIsConnected += ConnectionStatusChanged;
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

	// Update is called once per frame
	void Update () 
	{

	}

	void LateUpdate()
	{
		// Escape closes the overlay only while it is open and the main gameplay scene is loaded.
		if (helpBoxPanel.activeSelf && SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{

				HelpBoxScreenBackButtonPressed();
			}
		}
	}

	void ConnectionStatusChanged(bool isConnected)
    {
        if (!isConnected)
        {
            // A lost connection leaves whatever screen is open for Home with HUD and profile
            // shown.
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
        }
    }
    
	/// <summary>
	/// Hiding through this call destroys the markers but, unlike the back button, leaves the text
	/// panel and the return flags alone.
	/// </summary>
	public void ShowHelpBoxScreen(bool show, HelpBoxItemComponents[] _helpBoxItems)
	{
		helpBoxPanel.SetActive(show);

		if (show)
		{
			PopulateHelpBoxes(_helpBoxItems);
		}
		else
		{
			ClearHelpBoxList();
		}
	}

	private void PopulateHelpBoxes(HelpBoxItemComponents[] helpBoxItems)
	{
		helpBoxesList = new List<GameObject>();
		for(int i = 0; i < helpBoxItems.Length; i++)
		{
			GameObject tempHelp = Instantiate(helpBoxPrefab);
			// Parented without keeping world position, then moved to the target's world position,
			// so the marker sits over its target whatever the holder's layout.
			tempHelp.transform.SetParent(helpBoxHolder.transform, false);
			//Set button position in helpBoxHolder
			tempHelp.transform.position = helpBoxItems[i].objectToParentTo.transform.position;

			//Set Values in the HelpBoxScreen
			HelpBoxItem _helpItem = tempHelp.GetComponent<HelpBoxItem>();
			_helpItem.textBoxContents = helpBoxItems[i].helpBoxTextKey;
			_helpItem.helpBoxTextPos = helpBoxItems[i].helpBoxTextPos;
			_helpItem.helpBoxTextShape = helpBoxItems[i].helpBoxTextShape;

			helpBoxesList.Add(tempHelp);
		}

	}


	public void CollectionScreenHelpBoxButtonPressed()
	{
		ShowHelpBoxScreen(true,Singleton<CollectionsScreenUIManager>.Instance.helpBoxItems);
	}

	public void SellScreenHelpBoxButtonPressed()
	{
		ShowHelpBoxScreen(true,Singleton<SellScreenUIManager>.Instance.helpBoxItems);
	}

	public void DeckBuilderHelpBoxButtonPressed()
	{
		// Set so the back button returns to the deck builder's help options;
		// HomeScreenHelpBoxButtonPressed does the same for the home screen.
		cameFromDeckBuilder = true;
		ShowHelpBoxScreen(true,Singleton<DeckBuilderUIManager>.Instance.helpBoxItems);
	}

	public void StoreScreenHelpBoxButtonPressed()
	{
		ShowHelpBoxScreen(true,Singleton<StoreScreenUIManager>.Instance.helpBoxItems);

	}

	public void PVPCreatureScreenHelpBoxButtonPressed()
	{
		ShowHelpBoxScreen(true,Singleton<PVPCreatureScreenUIManager>.Instance.pvpKeyHelpBoxItems);
	}

	public void CreatureScreenHelpBoxButtonPressed()
	{
		ShowHelpBoxScreen(true,Singleton<PVPCreatureScreenUIManager>.Instance.helpBoxItems);
	}

	public void EventRewardScreenHelpBoxButtonPressed()
	{
		ShowHelpBoxScreen(true,Singleton<EventScreenUIManager>.Instance.helpBoxItems);
	} 

    public void HomeScreenHelpBoxButtonPressed()
    {
		cameFromHomeScreen = true;
        ShowHelpBoxScreen(true, Singleton<HomeScreenUIManager>.Instance.helpBoxItems);
    }

	public void HelpBoxTextPressed()
	{
		helpBoxTextPanel.SetActive(false);
	}

	public void HelpBoxScreenBackButtonPressed()
	{
		helpBoxPanel.SetActive(false);
		helpBoxTextPanel.SetActive(false);
		ClearHelpBoxList();

		// Each flag is cleared after use so a later overlay opened from another screen does not
		// return there.
		if (cameFromDeckBuilder)
		{
			Singleton<DeckBuilderUIManager>.Instance.HelpOptionsButtonPressed();
			cameFromDeckBuilder = false;
		}
        
		if (cameFromHomeScreen)
        {
            Singleton<HomeScreenUIManager>.Instance.HelpOptionsButtonPressed();
            cameFromHomeScreen = false;
        }
	}

	private void ClearHelpBoxList()
	{
		// Skips the case where the overlay has never been shown and the list is still null.
		if(helpBoxesList != null && helpBoxesList.Count > 0)
		{
			foreach(GameObject help in helpBoxesList)
			{
				Destroy(help);
			}
			helpBoxesList.Clear();
		}
	}
}

/// <summary>
/// Per-element help settings set up in the Inspector; helpBoxTextKey is the localization key each
/// marker receives.
/// </summary>
[System.Serializable]
public class HelpBoxItemComponents
{
	public GameObject objectToParentTo;
	public string helpBoxTextKey;
	public HelpBoxTextBoxSimplePosition helpBoxTextPos;
	public HelpBoxTextBoxShape helpBoxTextShape;
	
}
