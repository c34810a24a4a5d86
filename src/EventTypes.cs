/// <summary>
/// EventRewards "eventtype" holds these values as ints.
/// </summary>
public enum EventTypes
{
	Daily,
	Weekly
}
