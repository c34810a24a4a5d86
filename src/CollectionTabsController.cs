/*
 * Switches between the Collection and Sell screens. activeTab records the chosen tab, and
 * ReloadImages repaints both tab sprites and label colors from it. Tapping the already active tab
 * does nothing, and hiding the tab layer resets the marker to Collection.
 */
using UnityEngine;

using UnityEngine.UI;

public class CollectionTabsController : Singleton<CollectionTabsController>
{
	public GameObject collectionTabsLayer;

	public Image collectionTabImage;
	public Image sellTabImage;
	
	public Sprite collectionTabActiveImage;
	public Sprite collectionTabInactiveImage;
	
	public Sprite sellTabActiveImage;
	public Sprite sellTabInactiveImage;

	public Text collectionTabLabel;
	public Text sellTabLabel;
	
	private CollectionsTab activeTab;
	
	void Start()
	{
		ReloadImages();
	}
	
	public void CollectionTapped()
	{
		// Prevents re-entering the UI state that is already showing.
		if(activeTab == CollectionsTab.Collection)
			return;
		
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Collection);
		
		// The marker is updated only after the UI state change is requested, then the tabs are
		// repainted.
		activeTab =  CollectionsTab.Collection;
		ReloadImages();
	}
	
	public void SellTapped()
	{
		if(activeTab == CollectionsTab.Sell)
			return;
		
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Sell,true);
		
		activeTab =  CollectionsTab.Sell;
		ReloadImages();
	}
	
	public void ReloadImages()
	{
		// Each tab gets its active sprite and green label only when it matches activeTab;
		// otherwise it gets the inactive sprite and dark grey.
		collectionTabImage.sprite = activeTab == CollectionsTab.Collection ? collectionTabActiveImage : collectionTabInactiveImage;
		sellTabImage.sprite = activeTab == CollectionsTab.Sell ? sellTabActiveImage : sellTabInactiveImage;
		
		collectionTabLabel.color = activeTab == CollectionsTab.Collection ? StyleSheet.Instance.EnabledSubGreenColor() : StyleSheet.Instance.DisabledDarkGreyColor();
		sellTabLabel.color = activeTab == CollectionsTab.Sell ? StyleSheet.Instance.EnabledSubGreenColor() : StyleSheet.Instance.DisabledDarkGreyColor();
	}
	
	public void ResetMarker()
	{
		activeTab = CollectionsTab.Collection;
		ReloadImages();
	}
	
	public void ShowCollectionOptionsTab(bool show)
	{
		collectionTabsLayer.SetActive(show);

		if(show)
		{
		}
		else
		{
			// Resetting on hide means the tabs show Collection as active the next time they
			// appear.
			ResetMarker();
		}
	}
	
	
}
