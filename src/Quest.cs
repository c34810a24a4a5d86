/// <summary>
/// One quest step located by land, region and area, with PvP flag, energy cost, stack card,
/// creature ID and area card total.
/// </summary>
public class Quest
{
    public int QuestID;
    public int QuestLand;
    public int QuestRegion;
    public int QuestArea;
    public int QuestStep;
    public bool QuestIsPVP;
    public int QuestEnergyCost;
    public int QuestStackCard;
    public int QuestCreatureID;
    public int QuestAreaCardTotal;
}
