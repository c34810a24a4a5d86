using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// One speech bubble at a time, pointing at an anchor. The orientation names the corner of the
/// bubble that holds the tail, so a bottomLeft bubble sits above and to the right of its anchor.
/// </summary>
public class SpeechBubbleManager : Singleton<SpeechBubbleManager>
{
	public GameObject speechBubblePanel;
	public Transform bubbleTransform;
	public Text bubbleText;
	public GameObject bubbleTail;
	// Full-screen blocker: while shown, a tap anywhere closes the bubble (its button calls
	// BubblePressed).
	public GameObject bubbleBlocker;
	// Distance from the anchor to the bubble, for a bottomLeft bubble.
	public Vector3 bubbleOffset = new Vector3(150f, 120f, 0f);

	public void ShowSpeechBubble(bool show, string textKey, Transform anchor, SpeechBubbleOrientation orientation, bool useBlocker)
	{
		if (!show)
		{
			HideSpeechBubble();
			return;
		}

		bool tailLeft = (orientation == SpeechBubbleOrientation.bottomLeft || orientation == SpeechBubbleOrientation.topLeft);
		bool tailBottom = (orientation == SpeechBubbleOrientation.bottomLeft || orientation == SpeechBubbleOrientation.bottomRight);

		bubbleText.text = ScriptLocalization.Get(textKey);
		bubbleTransform.position = anchor.position + new Vector3(tailLeft ? bubbleOffset.x : -bubbleOffset.x, tailBottom ? bubbleOffset.y : -bubbleOffset.y, 0f);
		bubbleTail.transform.localScale = new Vector3(tailLeft ? 1f : -1f, tailBottom ? 1f : -1f, 1f);

		speechBubblePanel.SetActive(true);
		bubbleTail.SetActive(true);
		bubbleBlocker.SetActive(useBlocker);
	}

	public void HideSpeechBubble()
	{
		speechBubblePanel.SetActive(false);
		bubbleTail.SetActive(false);
		bubbleBlocker.SetActive(false);
	}

	public void BubblePressed()
	{
		HideSpeechBubble();
	}
}
