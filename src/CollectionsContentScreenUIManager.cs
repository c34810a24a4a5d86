/*
 * Holds references to the collections content panel and entry prefab; both button handlers have
 * empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionsContentScreenUIManager : Singleton<CollectionsContentScreenUIManager>
{
	public GameObject collectionsContentPanel;
	public GameObject collectionsCardEntryPrefab;

	public void CollectionsContentBackButtonPressed()
	{
	}
	
	public void CollectionsContentMenuButtonPressed()
	{
	}
}
