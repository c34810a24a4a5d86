/// <summary>
/// In-app product kinds, with Consumable as the default value 0.
/// </summary>
public enum ISN_InAppType
{
	Consumable,
	NonConsumable
}
