/*
 * Two serializable shop display records with identical fields, one for candy items and one for
 * card items.
 */
using UnityEngine;

[System.Serializable]
public class CandyShopItemStats
{
	public string price;
	public string title;
	public string description;
	public string imageName;
}

[System.Serializable]
public class CardShopItemStats
{
	public string price;
	public string title;
	public string description;
	public string imageName;
}
