/// <summary>
/// Image sources, numbered Library (0), Album (1) and Camera (2).
/// </summary>
public enum ISN_ImageSource
{
	Library,
	Album,
	Camera
}
