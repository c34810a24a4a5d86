/// <summary>
/// One formation slot made of five ints: id, level, evolution, type and quantity.
/// </summary>
public struct PVPFormation
{
	public int id;

	public int level;

	public int evolution;

	public int type;

	public int quantity;
}
