/// <summary>
/// One formation slot located by land, region, area, step, row and column, holding a card's ID,
/// type, level and quantity.
/// </summary>
public class FormationSlot
{
    public int slotID;
    public int slotLand;
    public int slotRegion;
    public int slotArea;
    public int slotStep;
    public int slotRow;
    public int slotColumn;
    public int slotCardID;
    public int slotCardType;
    public int slotCardLevel;
    public int slotCardQuantity;
    public int formationID;
}
