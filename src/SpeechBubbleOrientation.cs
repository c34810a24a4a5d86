/// <summary>
/// Four bubble orientations, with bottomLeft as the default value 0.
/// </summary>
public enum SpeechBubbleOrientation
{
	bottomLeft,
	bottomRight,
	topLeft,
	topRight
}
