/// <summary>
/// One leaderboard row holding a key, username, country code, level, magic, protection, leader card
/// ID and rank, plus an isMe flag.
/// </summary>
public struct LeaderboardOpponent
{
	public string key;

	public string username;

	public string countryCode;

	public int level;

	public int magic;

	public int protection;

	public int leaderCardID;

	public bool isMe;

	public int rank;
}
