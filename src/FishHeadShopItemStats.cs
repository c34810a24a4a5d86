/*
 * Serializable display data for a fish head shop item, with the price stored as a string.
 */
using UnityEngine;

[System.Serializable]
public class FishHeadShopItemStats
{
	public string price;
	public string title;
	public string description;
	public string imageName;
}
