using System;

/// <summary>
/// The player's result in a finished event.
/// </summary>
public class EventResult
{
	public DateTime date;
	public int rank;
	public int score;
	public int rewardID;
}
