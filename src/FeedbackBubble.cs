/*
 * Shows a short text on the bubble, raises it by riseDistance while fading it over animationTime,
 * then hides it; a new StartAnimation first cancels any running rise and snaps back to the shared
 * start position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A small bubble by a HUD bar that shows a change (e.g. "+12") and floats up as it fades.
/// </summary>
public class FeedbackBubble : MonoBehaviour
{
	public Text feedbackText;
	public float animationTime = 1.5f;
	public float riseDistance = 30f;

	private Vector3 startPosition;
	private Coroutine animationRoutine;

	public void StartAnimation(string text)
	{
		// Cancelling first resets the position, so the new rise starts from the resting spot
		// rather than mid-rise.
		StopRunning();
		gameObject.SetActive(true);
		feedbackText.text = text;
		startPosition = transform.localPosition;
		animationRoutine = StartCoroutine(Animate());
	}

	IEnumerator Animate()
	{
		for (float t = 0f; t < animationTime; t += Time.deltaTime)
		{
			float k = t / animationTime;
			transform.localPosition = startPosition + Vector3.up * (riseDistance * k);
			// Fades quadratically: halfway (k = 0.5) alpha is still 0.75.
			feedbackText.canvasRenderer.SetAlpha(1f - k * k);
			yield return null;
		}
		// Cleared first so ForceStopAnimation's StopRunning does not stop this finishing
		// coroutine.
		animationRoutine = null;
		transform.localPosition = startPosition;
		ForceStopAnimation();
	}

	void StopRunning()
	{
		if (animationRoutine != null)
		{
			StopCoroutine(animationRoutine);
			animationRoutine = null;
			transform.localPosition = startPosition;
		}
	}

	public void ForceStopAnimation()
	{
		StopRunning();
		feedbackText.canvasRenderer.SetAlpha(1f);
		gameObject.SetActive(false);
	}
}
