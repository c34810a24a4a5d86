/*
 * Runs the profile customization screen: picking an avatar from the Facebook picture and the
 * deck's character cards, cycling the country flag, editing the name and connecting Facebook, plus
 * a tutorial variant of the flow. BuildAvailableProfileImagesList fills two index-aligned lists,
 * sprites and card IDs, and selectedImageIndex points into both. The HUD avatar changes as soon as
 * the player cycles, but the leader card is saved only when the panel closes with imageChanged
 * set. Flag cycling saves the country code on every step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class CustomizeProfileScreenUIManager : Singleton<CustomizeProfileScreenUIManager> {
    /**************************************
    * Public members
    **************************************/

    public GameObject                   customizeProfilePanel;
    public InputField                   nameInputField;
    public Image                        playerProfileImage;
    public Image                        playerCountryFlagImage;
    public Text                         playerCountryFlagName;
    public GameObject                   facebookSection;

    /**************************************
    * Private members
    **************************************/

    private List<Sprite>                availableProfileImages;
    /// <summary>
    /// Index-aligned with availableProfileImages; the Facebook entry holds -1.
    /// </summary>
    private List<int>                   availableCardIds;
    private List<Sprite>                availableFlagImages;

    /// <summary>
    /// Points into both image lists; index 0 is the Facebook image whenever one was added.
    /// </summary>
    private int                         selectedImageIndex;
    private int                         selectedFlagIndex;
    /// <summary>
    /// Set by cycling or by Facebook login, and checked on close to decide whether a leader card is
    /// saved.
    /// </summary>
    private bool                        imageChanged;

    [Header("For AppLovin")]
    public GameObject                   adButtonsPanel;
    public Button                       showAdButton;
    public Text                         noRewardAdText;
    public Text                         allRewardsUsedAdText;
    public Button                       loadRewardAdButton;

    void Start()
    {
        imageChanged = false;
        selectedImageIndex = 0;
        selectedFlagIndex = 0;

        availableProfileImages = new List<Sprite>();
        availableCardIds = new List<int>();

        // All ad UI starts hidden.
        adButtonsPanel.SetActive(false);
        showAdButton.gameObject.SetActive(false);
        noRewardAdText.gameObject.SetActive(false);
        allRewardsUsedAdText.gameObject.SetActive(false);
        loadRewardAdButton.gameObject.SetActive(false);
    }

    public void ShowCustomizeProfileScreenPanel(bool show)
    {
        customizeProfilePanel.SetActive(show);

        if (show)
        {
			imageChanged = false;
			// The Facebook section is shown only while the player is not logged in.
			facebookSection.SetActive(!SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn());
            BuildAvailableProfileImagesList();
            // The list can be empty when the player has no character cards and no Facebook image,
            // and indexing it then throws.
            UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);

            // An empty stored code falls back to a fixed key, which the countries dictionary must
            // contain, because its indexer throws on a missing key.
            if (SingletonPersistent<GameManager>.Instance.playerStats.countryISOCode != string.Empty)
            {
                UpdatePlayerCountryFlagImage(SingletonPersistent<GameManager>.Instance.playerStats.countryISOCode);
            }
            else
            {
                UpdatePlayerCountryFlagImage("IG");
            }

            nameInputField.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
        }
		else 
		{
			if (imageChanged)
			{				
				imageChanged = false;
				// Index 0 with a logged-in Facebook profile image means the Facebook picture,
				// which is saved with the current leader ID and the Facebook flag; any other index
				// saves the chosen card's ID.
				if (selectedImageIndex == 0 && SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn() == true && SingletonPersistent<SocialManager>.Instance.profileImage != null)
				{					
					SingletonPersistent<GameManager>.Instance.ChangePlayerLeaderCardID(SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID, true);
				}				
				else
				{					
					SingletonPersistent<GameManager>.Instance.ChangePlayerLeaderCardID(availableCardIds[selectedImageIndex], false);
				}
			}
            // The lists are emptied on close and rebuilt on the next show.
            availableProfileImages.Clear();
            availableCardIds.Clear();
		}
    }

	/// <summary>
	/// Rebuilds both lists from scratch and picks the starting index. For example, when logged in
	/// with a profile image, with useFBProfileImage false, deck IDs 5 and 9 and leader 9, the ID
	/// list becomes -1, 5, 9 and selectedImageIndex becomes 2.
	/// </summary>
	private void BuildAvailableProfileImagesList ()
	{		
        availableProfileImages.Clear();
        availableCardIds.Clear();
        selectedImageIndex = 0;

		// first entry is FB image if we have a FB profile image
        Debug.Log("building profile images list, FB logged in: " + SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn());
		if (SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn() == true && SingletonPersistent<SocialManager>.Instance.profileImage != null)
		{
            Debug.Log("building profile images list, FB logged in and profile image loaded");
			// The sprite spans the whole texture, with its pivot at the top-right corner (1, 1).
			Sprite fbSprite = Sprite.Create(SingletonPersistent<SocialManager>.Instance.profileImage, new Rect(0.0f, 0.0f, SingletonPersistent<SocialManager>.Instance.profileImage.width, SingletonPersistent<SocialManager>.Instance.profileImage.height), new Vector2(1.0f, 1.0f));
			availableProfileImages.Add(fbSprite);			
            availableCardIds.Add(-1);
            if (SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage == true)
            {
                selectedImageIndex = 0;
                UpdatePlayerProfileImage(availableProfileImages[0]);
            }
		}
				
        // Character cards are listed in deck order, skipping null and other entries, and a
        // card in the deck twice appears twice.
        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++)
        {
            if (SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i] == null || SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardType != CardType.Character)
            {
                continue;
            }
			
			// cardSprites is indexed by card ID, so it needs an entry for every character card ID
			// in the deck.
			availableProfileImages.Add(SingletonPersistent<GameManager>.Instance.cardSprites[SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID]);						
            availableCardIds.Add(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID);                        

            if (SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage == false && SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID == SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID)
            {
                // With no match, selectedImageIndex stays 0, the first image.
                selectedImageIndex = availableProfileImages.Count - 1;
            }
        }

        // Hides the loading indicator, including the one FacebookButtonPressed shows when a
        // successful login leads here.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
    }

    private void UpdatePlayerProfileImage(Sprite mySprite)
    {						
		playerProfileImage.sprite = mySprite;
        // The HUD avatar follows every change at once, even before the choice is saved.
        Singleton<HUDUIManager>.Instance.SetPlayerAvatar(mySprite);
    }

    private void UpdatePlayerCountryFlagImage(string isoCode)
    {
        Dictionary<string, Country> countries = SingletonPersistent<GameManager>.Instance.countries;
        Country country = countries[isoCode];
        playerCountryFlagImage.sprite = country.flagImage;
		playerCountryFlagName.text = country.countryName;        
    }

    /// <summary>
    /// Takes the country at a position in the dictionary's key enumeration order, shows it and
    /// stores its code on the player.
    /// </summary>
    private void UpdatePlayerCountryFlagImage(int index)
    {
        Dictionary<string, Country> countries = SingletonPersistent<GameManager>.Instance.countries;
        string isoCode = countries.Keys.ElementAt<string>(index);
        Country country = countries[isoCode];
        playerCountryFlagImage.sprite = country.flagImage;
        playerCountryFlagName.text = country.countryName;

        SingletonPersistent<GameManager>.Instance.UpdatePlayerCountryCode(country.isoCode);
    }

    public void NextButtonPressed()
    {
        CycleProfileImage(1);
    }

    public void PrevButtonPressed()
    {
        CycleProfileImage(-1);
    }

    public void PrevFlagButtonPressed()
    {
        CycleFlagImage(-1);
    }

    public void NextFlagButtonPressed()
    {
        CycleFlagImage(1);
    }

    /// <summary>
    /// Wraps in both directions: with 3 images, 2 + 1 goes to 0 and 0 − 1 goes to 2. Every press
    /// marks the image as changed.
    /// </summary>
    private void CycleProfileImage(int iterator)
    {        
		imageChanged = true;
        selectedImageIndex += iterator;

        if (selectedImageIndex >= availableProfileImages.Count)
        {
            selectedImageIndex = 0;
        }
        else if (selectedImageIndex <= -1)
        {
            selectedImageIndex = availableProfileImages.Count - 1;
        }
       
        UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);
    }

    private void CycleFlagImage(int iterator)
    {
        // selectedFlagIndex starts at 0 and is not set from the player's current country, so the
        // first step moves away from entry 0. With 5 countries, 4 + 1 wraps to 0 and 0 − 1 wraps
        // to 4.
        selectedFlagIndex += iterator;

        Dictionary<string, Country> countries = SingletonPersistent<GameManager>.Instance.countries;

        if (selectedFlagIndex >= countries.Count)
        {
            selectedFlagIndex = 0;
        }
        else if (selectedFlagIndex <= -1)
        {
            selectedFlagIndex = countries.Count - 1;
        }

        UpdatePlayerCountryFlagImage(selectedFlagIndex);        
    }

    /**************************************
    * Social Channel Events
    **************************************/

    public void FacebookButtonPressed()
    {
        // Login is attempted only once Facebook reports as initialized; otherwise the press does
        // nothing.
        if (SingletonPersistent<SocialManager>.Instance.isFBInitialized() == true)
        {
            Singleton<LoadingScreenUIManager>.Instance.Loading(true);
            SingletonPersistent<SocialManager>.Instance.CallFBLogin(FBConnectedSuccess, FBConnectedFail);
        }
    }

    public void FBConnectedSuccess()
    {
        facebookSection.SetActive(false);
        // After login the Facebook picture comes first and is selected, and imageChanged makes the
        // next close save it.
        BuildAvailableProfileImagesList();
		selectedImageIndex = 0;
        UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);
        SingletonPersistent<GameManager>.Instance.ConnectFacebookIDToPlayer();
		imageChanged = true;
    }

    public void FBConnectedFail()
    {
		// for now, do nothing
    }

    public void BackButtonPressed()
    {
        ShowCustomizeProfileScreenPanel(false);
    }

    public void PlayerNameEditEnd(string newName)
    {
        if (newName != SingletonPersistent<GameManager>.Instance.playerStats.playerName)
        {
            // The length check applies to the field's text and allows 4 to 20 characters
            // inclusive; for example, 3 characters shows a message and saves nothing.
            if (nameInputField.text.Length < 4 || nameInputField.text.Length > 20)
            {
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Your name can only have a length of 4-20 characters", true);
                return;
            }            
            Debug.Log("Player selected name: " + nameInputField.text);
            // The analytics event carries the old name and the new one before the name is changed.
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("edit_profile_name", SingletonPersistent<GameManager>.Instance.playerStats.playerName, "Is now: " + nameInputField.text);
            SingletonPersistent<GameManager>.Instance.ChangePlayerName(nameInputField.text);
        }
    }

    public void TutorialShowCustomizeProfileScreen()
    {
        // Fresh lists are allocated here before the build.
        availableProfileImages = new List<Sprite>();
        availableCardIds = new List<int>();
        BuildAvailableProfileImagesList();
        UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);
        nameInputField.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
    }

    public void TutorialEnterButtonPressed()
    {
        // Writes the choice straight into playerStats, using the same Facebook-first rule as
        // closing the panel.
        if (selectedImageIndex == 0 && SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn() == true && SingletonPersistent<SocialManager>.Instance.profileImage != null)
        {
            SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = true;
        }        
        else
        {
            SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = false;
            SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID = availableCardIds[selectedImageIndex];
        }
        
        Singleton<TutorialManager>.Instance.TutorialOfficiallyComplete();
    }

    // for updating the name string from where the player name is updated to take into account a Facebook name update.
    // it doesn't need any processing so we can just grab the name from Game Manager
    public void UpdatePlayerName()
    {
        nameInputField.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
    }

    public void AppLovinShowRewardAdButtonPressed()
    {
        // Forwards to AdvertisingManager to show a rewarded ad.
        SingletonPersistent<AdvertisingManager>.Instance.ShowAdvertisementForReward();
    }

    public void AppLovinLoadRewardAdButtonPressed()
    {
    }
}
