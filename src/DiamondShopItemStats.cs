/// <summary>
/// Serializable display data for a diamond shop item, with the price stored as text.
/// </summary>
[System.Serializable]
public class DiamondShopItemStats
{
    public string price;
    public string title;
    public string description;
    public string iconName;
}
