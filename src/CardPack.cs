/// <summary>
/// Serializable card pack definition: availability window, image locations, five weights, cost in a
/// ticket type or currency, priority, buy limit, quantity, localization keys and pack type.
/// </summary>
[System.Serializable]
public class CardPack
{
    public int id;
    public string name;
    public string description;
    public System.DateTime startDate;
    public System.DateTime endDate;
    public string bannerImageLoc;
    public string thumbnailImageLoc;
    public int weight1;
    public int weight2;
    public int weight3;
    public int weight4;
    public int weight5;
    public int cost;
    public int priority;
    public TicketType ticket;
    public InGameCurrency currency;
    public bool isFeatured;
    public int buyLimit;
    public bool isEnabled;
    public int quantity;
    public bool isTutorialPack;
    public string nameKey;
    public string descriptionKey;
    public CardPackType cardPackType;
    /// <summary>
    /// Starts at -1, while the other int fields start at 0.
    /// </summary>
    public int freePackId = -1;
}
