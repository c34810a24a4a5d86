/// <summary>
/// One step of a battle as the server played it out.
/// </summary>
public class BattleStepDetails
{
	public int playerIndex;
	public BattleAction action;
	public int row;
	public int column;
	public int healthChange;
	public int targetRow;
	public int targetColumn;
	public int ability;
	public RewardType reward;
	public int rewardAmount;
	public int rewardID;
}
