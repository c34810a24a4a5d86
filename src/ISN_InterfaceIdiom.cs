/// <summary>
/// Interface idioms in which Undefined is -1 although it is listed last, while Phone is 0 and Pad
/// is 1.
/// </summary>
public enum ISN_InterfaceIdiom
{
	Phone,
	Pad,
	Undefined = -1
}
