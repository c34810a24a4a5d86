/// <summary>
/// Plist value kinds, numbered String (0) through Dictionary (5).
/// </summary>
public enum ISD_PlistValueTypes
{
	String,
	Integer,
	Float,
	Boolean,
	Array,
	Dictionary
}
