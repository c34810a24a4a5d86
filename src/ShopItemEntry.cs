using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One candy or fishhead bundle in the store. The store fills its texts and image; the buy button
/// starts the real-money purchase through the store screen.
/// </summary>
public class ShopItemEntry : MonoBehaviour
{
	[HideInInspector]
	public StoreProduct product;
	public Text nameText;
	public Text descText;
	public Text priceText;
	public Image entryImage;

	public Text GetNameText()
	{
		return nameText;
	}

	public Text GetDescText()
	{
		return descText;
	}

	public Text GetPriceText()
	{
		return priceText;
	}

	public virtual string GetImageName()
	{
		return product != null ? product.imageName : string.Empty;
	}

	public Image GetEntryImage()
	{
		return entryImage;
	}

	public virtual void BuyButtonPressed()
	{
		Singleton<StoreScreenUIManager>.Instance.ProcessPurchase(product);
	}
}
