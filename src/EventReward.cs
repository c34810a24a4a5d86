/// <summary>
/// One event reward entry: display name, percent, ticket, candy and fishhead amounts, event type
/// and tier.
/// </summary>
public class EventReward
{
    public int id;
    public string displayName;
    public int percent;
    public int ticketValue;
    public TicketType ticketType;
    public int candyValue;
    public int fishheadValue;
    public EventTypes eventType;
    public int tier;
}
