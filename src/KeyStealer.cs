/// <summary>
/// Pairs a stealer's user ID with their display name.
/// </summary>
public struct KeyStealer
{
	public string stealerUserID;

	public string stealerName;
}
