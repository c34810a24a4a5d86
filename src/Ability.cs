/// <summary>
/// Plain data record for one ability; fields are filled by other code and read by the effect
/// display.
/// </summary>
public class Ability
{
    public int abilityID;
    public AbilityType abilityType;
    public RangeType abilityRange;
    public float abilityEffectPercentage;
    public int abilityTriggerChance;
    public string abilityName;
    public string particleName;
    public FactionType targetFaction;
    public FamilyType targetFamily;
}
