/// <summary>
/// Image formats for gallery loads, numbered PNG (0) and JPEG (1).
/// </summary>
public enum IOSGalleryLoadImageFormat
{
	PNG,
	JPEG
}
