/// <summary>
/// One reward, made of its RewardType, an amount and a reward ID.
/// </summary>
public struct Reward
{
	public RewardType rewardType;

	public int amount;

	public int rewardID;
}
