/*
 * Builds and tears down the store screen: candy (soft currency), fishhead (hard currency) and card
 * pack panels share one options panel and a row of tab buttons whose text colour and sprite mark
 * the active tab. ShowShopPanel and ShowCardPanel refuse to open unless the battle UI is hidden,
 * then destroy previously spawned entries through ClearShops and instantiate fresh ones from the
 * IAP product list or the given card packs. ProcessPurchase stores the USD price in tempPriceUSD
 * until ShowPurchaseSuccess reports it to analytics and zeros it. The Escape key and a lost
 * connection both lead to StoreScreenBackButtonPressed, which clears the shops and returns the UI
 * to Home.
 */
using System;
using I2.Loc;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI; 

public class StoreScreenUIManager : Singleton<StoreScreenUIManager> {

	[Header("Panels")]
	public GameObject candyPanel;
	public GameObject cardPanel;
	public GameObject fishheadPanel;
	public GameObject storeOptionsPanel;

	[Header("Candy Shop")]
	public Text candyButtonText;
	public GridLayoutGroup candyLayoutGroup;
	public GameObject candyShopItemPrefab;
	public GameObject candyFeatureItemPrefab;
	public GameObject candyFeatureGroup;
	private StoreProduct candyFeatureItem;

	[Header("Card Shop")]
	public Text cardButtonText;
	public GameObject cardShopDescription;
	public GridLayoutGroup cardsLayoutGroup;
	public GameObject cardsShopItemPrefab;
	public GameObject cardFeatureItemPrefab;
	public GameObject cardFeatureGroup;
    public ShopCardItemEntry cardShopFeatureItem;
	private CardPack cardFeatureItem;
    /// <summary>
    /// Entries spawned by PopulateCardShop; null until the card shop is first populated, and
    /// emptied by ClearShops.
    /// </summary>
    List<GameObject> cardsShopItemsList;

	[Header("FishHead Shop")]
	public Text fishheadButtonText;
	public GridLayoutGroup fishheadLayoutGroup;
	public GameObject fishheadShopItemPrefab;
	public GameObject fishheadFeatureItemPrefab;
	public GameObject fishheadFeatureGroup;
	private StoreProduct fishheadFeatureItem;

	[Header("Others")]
	public ScrollRect candyScrollRect;
	public ScrollRect cardScrollRect;
	public ScrollRect fishheadScrollRect;
	/// <summary>
	/// Entries spawned by PopulateSoftHardShop for either the candy or the fishhead shop, emptied
	/// by ClearShops.
	/// </summary>
	List<GameObject> shopItemsList;


	[Header("Bottom Buttons")]
	public Image candyButtonImage;
    public Sprite candyButtonOn;
    public Sprite candyButtonOff;
	public Image cardButtonImage;
	public Sprite cardButtonOn;
	public Sprite cardButtonOff;
	public Image fishheadButtonImage;
	public Sprite fishheadButtonOn;
	public Sprite fishheadButtonOff;

	[Header("Help Boxes")]
	public HelpBoxItemComponents[] helpBoxItems;

	[System.NonSerialized]
	public Color textGrey;

	[System.NonSerialized]
	public Color textGreen;
    
	[System.NonSerialized]
	public float tempPriceUSD;

	void Awake () {
		// The same 0.6 grey as StyleSheet.DisabledDarkGreyColor; NonSerialized, so the inspector
		// never supplies it.
		textGrey.r = 0.6f;
		textGrey.g = 0.6f;
		textGrey.b = 0.6f;
		textGrey.a = 1f;
		// Copied from UIManager at Awake, so the UIManager instance must be reachable by then.
		textGreen = UIManager.Instance.categoryButtonOnStateColor;
	}

	void LateUpdate() {
		// Escape acts only in the main gameplay scene and only while the options panel is open.
		if (GameManager.Instance.IsMainGameplayScene && Input.GetKeyDown(KeyCode.Escape) && IsStoreActive() == true) {
			StoreScreenBackButtonPressed();
		}
	}

	// subscribe to the events
	void OnEnable () {
		GameManager.onIsConnected += ConnectionStatusChanged;
	}
	
	void OnDisable () {
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	void ConnectionStatusChanged (bool isConnected) {
		// Checking activeSelf keeps a disconnect while the store is closed from sending the exit
		// analytics event or changing UI state.
		if (!isConnected && storeOptionsPanel.activeSelf) {
			StoreScreenBackButtonPressed();
		}
	}
	public bool IsStoreActive() {
		return storeOptionsPanel.activeSelf;
	}

	public void ShowShopPanel(bool show, InGameCurrency _currencyType) {

		//  Make sure we can actually see the store. This isn't a necessary popup so just don't show it if we're not on the non-purchase ui state.
		if(BattleUIManager.Instance.GetUIState() != BattleUIManager.BattleUIState.Hidden)
			return;

		// Clearing first keeps old entries from piling up beside the new ones when the panel is
		// reopened.
		ClearShops();
		
		storeOptionsPanel.SetActive(show);
		// A currency value other than Soft or Hard matches no case and leaves both panels as they
		// were; the card tab is forced off below in every case.
		switch (_currencyType) {
			case InGameCurrency.Soft:
				candyPanel.SetActive(show);
				fishheadPanel.SetActive(false);

				candyButtonText.color = textGreen;
				fishheadButtonText.color = textGrey;

				candyButtonImage.sprite = candyButtonOn;
				fishheadButtonImage.sprite = fishheadButtonOff;
				break;
			case InGameCurrency.Hard:
				fishheadPanel.SetActive(show);
				candyPanel.SetActive(false);

				fishheadButtonText.color = textGreen;
				candyButtonText.color = textGrey;

				fishheadButtonImage.sprite = fishheadButtonOn;
				candyButtonImage.sprite = candyButtonOff;
				break;
		}
		cardPanel.SetActive(false);			
		cardButtonText.color = textGrey;

		cardButtonImage.sprite = cardButtonOff;
		// When hiding, both tabs are greyed even though the switch already deactivated only the
		// chosen panel.
		if (show) {
			PopulateSoftHardShop(IAPManager.Instance.storeProducts, _currencyType);
			
		} else {	
			candyPanel.SetActive(false);
			fishheadPanel.SetActive(false);
			candyButtonText.color = textGrey;
			fishheadButtonText.color = textGrey;

			candyButtonImage.sprite = candyButtonOff;
			fishheadButtonImage.sprite = fishheadButtonOff;
		}
	}

	public void ShowCardPanel(bool show, CardPack[] cardPacksToShow) {
		//  Make sure we can actually see the store. This isn't a necessary popup so just don't show it if we're not on the non-purchase ui state.
		if(BattleUIManager.Instance.GetUIState() != BattleUIManager.BattleUIState.Hidden)
			return;

		ClearShops();
		cardPanel.SetActive(show);
		// When show is false, only the panels are hidden; tab colours and sprites keep their
		// previous state.
		storeOptionsPanel.SetActive(show);
		
		if (show) {
			PopulateCardShop(cardPacksToShow);					
			cardButtonText.color = textGreen;
			cardButtonImage.sprite = cardButtonOn;
			candyButtonImage.sprite = candyButtonOff;
			fishheadButtonImage.sprite = fishheadButtonOff;
			candyPanel.SetActive(false);
			fishheadPanel.SetActive(false);
			candyButtonText.color = textGrey;
			fishheadButtonText.color = textGrey;
		}
	}
	
	/// <summary>
	/// Spawns one entry per visible pack, ordered by ascending priority, either into the featured
	/// group or the regular grid.
	/// </summary>
	private void PopulateCardShop (CardPack[] cardShopItems) {
		cardsShopItemsList = new List<GameObject>();
		cardShopDescription.SetActive(true);

		// Current time in ticks shifted by the daily-reward offset in hours, e.g. an offset of -5
		// turns 17:00 UTC into 12:00 before comparing with pack dates.
		long utc = DateTime.UtcNow.AddHours(GameManager.Instance.dailyRewardTimeZoneOffset).Ticks;

		CardPack[] cardPacksPopulated = new CardPack[cardShopItems.Length];
		// Replaces the array allocated above with the sorted copy.
		cardPacksPopulated = cardShopItems.OrderBy(x=> x.priority).ToArray();


		for (int i = 0; i < cardPacksPopulated.Length; i++) {
			CardPack iCardPack = cardPacksPopulated[i];

			// A disabled pack is shown only if the player holds at least one of its ticket type.
			if (!iCardPack.isEnabled && iCardPack.ticket == TicketType.None)
				continue;
			if (!iCardPack.isEnabled && iCardPack.ticket != TicketType.None) {
				int ticketsOwned = GameManager.Instance.playerStats.currentTickets[(int)iCardPack.ticket];
				if (ticketsOwned <= 0)
					continue;
			}

			// Packs are hidden before startDate and after endDate, except tutorial packs, which
			// ignore the end date.
			if (iCardPack.startDate.Ticks > utc || (iCardPack.endDate.Ticks < utc && !iCardPack.isTutorialPack))
				continue;

			GameObject go;
            
			// Each featured pack goes into the feature group and hides the shop description;
			// several featured packs all land there.
			if (iCardPack.isFeatured) {
				go = Instantiate(cardFeatureItemPrefab) as GameObject;
				go.transform.SetParent(cardFeatureGroup.transform, false);
				cardShopDescription.SetActive(false);
			}
			else {
				go = Instantiate(cardsShopItemPrefab) as GameObject;
				go.transform.SetParent(cardsLayoutGroup.transform, false);
			}			
						
			var ticketToUse = false;
			// Owning a matching ticket applies even to enabled packs: the price shows "1" and
			// SetCardPack is told to use the ticket.
			if (iCardPack.ticket != TicketType.None && GameManager.Instance.playerStats.currentTickets[(int)iCardPack.ticket] > 0) {
				ticketToUse = true;
			}
			
			Text cardName = go.GetComponent<ShopCardItemEntry>().GetNameText();
			cardName.text = iCardPack.name;
			
			Text cardDesc = go.GetComponent<ShopCardItemEntry>().GetDescText();
			cardDesc.text = iCardPack.description;
			
			Text cardPrice = go.GetComponent<ShopCardItemEntry>().GetPriceText();
			cardPrice.text = iCardPack.cost.ToString();
			
			string cardImageName = go.GetComponent<ShopCardItemEntry>().GetImageName();
			// The value returned by GetImageName is overwritten with the pack thumbnail, which is
			// then loaded from Resources under "Store/".
			cardImageName = iCardPack.thumbnailImageLoc;
			
			Image cardImage = go.GetComponent<ShopCardItemEntry>().GetEntryImage();
			cardImage.sprite = Resources.Load<Sprite>("Store/" + cardImageName);

			// A non-empty localization key takes precedence over the raw name or description set
			// above.
			if (iCardPack.descriptionKey != String.Empty && iCardPack.descriptionKey != null) {
				cardDesc.text = ScriptLocalization.Get(iCardPack.descriptionKey);
        	}
			if (iCardPack.nameKey != String.Empty && iCardPack.nameKey != null) {
				cardName.text = ScriptLocalization.Get(iCardPack.nameKey);
			}
			
			if (ticketToUse) {
				cardPrice.text = "1";
			}
			
			go.GetComponent<ShopCardItemEntry>().SetCardPack(iCardPack, ticketToUse);
						

            cardsShopItemsList.Add(go);
		}
		
		// Change scroll back to default so dont get jumped inbetween
		cardScrollRect.horizontalNormalizedPosition = 0f;
		
	}

	/// <summary>
	/// Skips disabled products, splits the rest by currency, and spawns entries only for the
	/// requested currency, sorted by ascending amount; featured products go into that currency's
	/// feature group.
	/// </summary>
	private void PopulateSoftHardShop (StoreProduct[] allSoftHardShopItems, InGameCurrency _currency) {
		shopItemsList = new List<GameObject>();
		
		List<StoreProduct> softShopItemsList = new List<StoreProduct>();
		List<StoreProduct> hardShopItemsList = new List<StoreProduct>();
		for (int i = 0; i < allSoftHardShopItems.Length; i++) {
			if (allSoftHardShopItems[i].isEnabled == false)
				continue;
	
    		switch (allSoftHardShopItems[i].currencyType) {
    			case InGameCurrency.Soft:
    				softShopItemsList.Add(allSoftHardShopItems[i]);
    				break;
    			case InGameCurrency.Hard:
    				hardShopItemsList.Add(allSoftHardShopItems[i]);
    				break;
    		}
		}
		
		// sort the lists by amount
		List<StoreProduct> sortedList = new List<StoreProduct>();
		
		switch (_currency) {
			case InGameCurrency.Soft:
				sortedList = softShopItemsList.OrderBy(x => x.amount).ToList();
				break;
			case InGameCurrency.Hard:
				sortedList = hardShopItemsList.OrderBy(x => x.amount).ToList();
				break;	
		}
		// An empty list is only logged; no entries are spawned and the scroll reset still runs.
		if (sortedList.Count <= 0)
		{
			Debug.LogError("Sorted List is empty");
		}
		for (int i = 0; i < sortedList.Count; i++) {

			GameObject go;
			if (_currency == InGameCurrency.Soft) {

				if (!sortedList[i].isFeature) {
					go = Instantiate (candyShopItemPrefab) as GameObject;
					go.transform.SetParent (candyLayoutGroup.transform, false);
				}
				else {
					go = Instantiate(candyFeatureItemPrefab) as GameObject;
					go.transform.SetParent(candyFeatureGroup.transform, false);
				}

			} else {
				if (!sortedList[i].isFeature) {
					go = Instantiate(fishheadShopItemPrefab) as GameObject;
					go.transform.SetParent(fishheadLayoutGroup.transform, false);
				}
				else {
					go = Instantiate(fishheadFeatureItemPrefab) as GameObject;
					go.transform.SetParent(fishheadFeatureGroup.transform, false);
				}
			}

			ShopItemEntry shopItemEntry = go.GetComponent<ShopItemEntry>();
			shopItemEntry.product = sortedList[i];

			Text itemName = go.GetComponent<ShopItemEntry>().GetNameText();
			itemName.text = sortedList[i].displayName;
			
			Text itemDesc = go.GetComponent<ShopItemEntry>().GetDescText();
			// The description field shows the currency amount granted, not a text description.
			itemDesc.text = sortedList[i].amount.ToString();
			
			Text itemPrice = go.GetComponent<ShopItemEntry>().GetPriceText();
			itemPrice.text = sortedList[i].priceUSD.ToString();
			
			string imageName = go.GetComponent<ShopItemEntry>().GetImageName();
			// As in the card shop, the entry's own image name is replaced by the product's
			// imageName before loading from "Store/".
			imageName = sortedList[i].imageName;
			
			Image entryImage = go.GetComponent<ShopItemEntry>().GetEntryImage();
			entryImage.sprite = Resources.Load<Sprite>("Store/" + imageName);
						
            shopItemsList.Add(go);
		}
		
		// Any currency other than Soft resets the fishhead scroll.
		if (_currency == InGameCurrency.Soft) {
			// Change scroll back to default so dont get jumped inbetween
			candyScrollRect.horizontalNormalizedPosition = 0f;
		} else {
			fishheadScrollRect.horizontalNormalizedPosition = 0f;		
		}
	}
	
	/// <summary>
	/// Destroy takes effect at the end of the frame; clearing the lists keeps a later call from
	/// destroying the same objects again.
	/// </summary>
	private void ClearShops () {
		
		if (shopItemsList != null && shopItemsList.Count > 0) {
			foreach (GameObject go in shopItemsList) {
				Destroy(go);
			}
			shopItemsList.Clear();
		}
		if (cardsShopItemsList != null && cardsShopItemsList.Count > 0) {
			foreach (GameObject go in cardsShopItemsList) {
				Destroy(go);
			}
			cardsShopItemsList.Clear();
		}
	}

	
	/// <summary>
	/// Only one pending price is kept, so a second purchase started before the success callback
	/// overwrites the first price.
	/// </summary>
	public void ProcessPurchase (StoreProduct product) {
		MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mProcessTransaction", true);
		tempPriceUSD = product.priceUSD;
		IAPManager.Instance.InitiatePurchase(product);
	}


	/// <summary>
	/// Message text is the localized prefix, the amount and a localized currency suffix; for any
	/// other currency no message is shown, but the analytics event is still sent and the HUD
	/// refreshed.
	/// </summary>
	public void ShowPurchaseSuccess (InGameCurrency currency, int value) {
		Debug.Log("StoreScreenUIManager: IAP show purchase success");
		if (currency == InGameCurrency.Soft) {
			MessageScreenUIManager.Instance.ShowMessagePanel(true, ScriptLocalization.Get("mfYouBought") + " " + value + " " + ScriptLocalization.Get("mfCandiesEx"), true);
		}
		else if (currency == InGameCurrency.Hard) {
			MessageScreenUIManager.Instance.ShowMessagePanel(true, ScriptLocalization.Get("mfYouBought") + " " + value + " " + ScriptLocalization.Get("mfFishheadsEx"), true);
		}
		AnalyticsManager.Instance.SendEvent("in_app_purchase", "From Store", currency.ToString(), value.ToString(), tempPriceUSD.ToString());
		// Zeroing after the event means a later success without a new ProcessPurchase reports a
		// price of 0.
		tempPriceUSD = 0;

		HUDUIManager.Instance.RefreshHUD(false);
	}

	public void StoreScreenBackButtonPressed() {
		// Analytics
		AnalyticsManager.Instance.SendEvent("exit_shop_screen", 1);

		candyButtonText.color = textGrey;
		cardButtonText.color = textGrey;
		fishheadButtonText.color = textGrey;

		ClearShops();
		UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
	}

}
