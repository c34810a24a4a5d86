/// <summary>
/// One level table row: XP to the next level, ally cap, base energy and max deck cost.
/// </summary>
public class PlayerLevel
{
    public int level;
    public int xpToNextLevel;
    public int maxAllies;
    public int baseEnergy;
    public int maxDeckCost;
}
