/// <summary>
/// Serializable store product: reference and product IDs, display text, image, amount, USD price,
/// currency type, and feature and enabled flags.
/// </summary>
[System.Serializable]
public class StoreProduct
{
    public int id;
    public string referenceName;
    public string productID;
    public string displayName;
    public string description;
    public string imageName;
    public int amount;
    public float priceUSD;
    public InGameCurrency currencyType;
    public bool isFeature;
    public bool isEnabled;
}
