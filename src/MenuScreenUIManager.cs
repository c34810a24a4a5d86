/*
 * Holds references to the menu panel and one notification GameObject per menu section. It exposes
 * a public pressed handler for each section button and for the back button, for UI buttons to bind
 * to.
 */
using UnityEngine;

public class MenuScreenUIManager : Singleton<MenuScreenUIManager>
{
	public GameObject menuPanel;

	public GameObject notifHome;
	public GameObject notifQuests;
	public GameObject notifInbox;
	public GameObject notifCardPacks;
	public GameObject notifSell;
	public GameObject notifEnhance;
	public GameObject notifEvolve;
	public GameObject notifFormations;
	public GameObject notifCollections;
	public GameObject notifDens;
	public GameObject notifHelp;
	public GameObject notifSettings;

	public void MenuScreenHomeButtonPressed()
	{
	}

	public void MenuScreenQuestsButtonPressed()
	{
	}

	public void MenuScreenInboxButtonPressed()
	{
	}

	public void MenuScreenCardPacksButtonPressed()
	{
	}

	public void MenuScreenSellButtonPressed()
	{
	}

	public void MenuScreenEnhanceButtonPressed()
	{
	}

	public void MenuScreenEvolveButtonPressed()
	{
	}

	public void MenuScreenFormationsButtonPressed()
	{
	}

	public void MenuScreenCollectionsButtonPressed()
	{
	}

	public void MenuScreenDensButtonPressed()
	{
	}

	public void MenuScreenHelpButtonPressed()
	{
	}

	public void MenuScreenSettingsButtonPressed()
	{
	}

	public void MenuScreenBackButtonPressed()
	{
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
