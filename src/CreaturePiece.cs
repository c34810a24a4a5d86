/// <summary>
/// Ties one piece record, by piece ID and index, to a creature ID.
/// </summary>
public class CreaturePiece
{
    public int creaturePieceID;
    public int creaturePieceIDX;
    public int creatureID;
}
