// Stand-in for the "Auto" coroutine tween helpers (global namespace): the Easer delegate, the Ease
// curves and Auto's Transform extension coroutines, which move, rotate and scale a Transform over
// `duration` seconds of frames (Time.deltaTime) along an easing curve.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate float Easer(float t);

public static class Ease
{
	public static readonly Easer Linear = t => t;
	public static readonly Easer CubeIn = t => t * t * t;
	public static readonly Easer CubeOut = t => 1f - CubeIn(1f - t);
	public static readonly Easer CubeInOut = t => t <= 0.5f ? CubeIn(t * 2f) * 0.5f : CubeOut(t * 2f - 1f) * 0.5f + 0.5f;
}

public static class Auto
{
	// The eased progress for each frame, from 0 up to ease(1) on the last frame.
	static IEnumerable<float> Steps(float duration, Easer ease)
	{
		for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
			yield return ease(elapsed / duration);
		yield return ease(1f);
	}

	public static IEnumerator MoveTo(this Transform transform, Vector3 target, float duration, Easer ease)
	{
		Vector3 start = transform.localPosition;
		foreach (float e in Steps(duration, ease))
		{
			transform.localPosition = start + (target - start) * e;
			yield return null;
		}
	}

	public static IEnumerator MoveFrom(this Transform transform, Vector3 source, float duration, Easer ease)
	{
		Vector3 target = transform.localPosition;
		transform.localPosition = source;
		return MoveTo(transform, target, duration, ease);
	}

	public static IEnumerator RotateTo(this Transform transform, Quaternion target, float duration, Easer ease)
	{
		Quaternion start = transform.localRotation;
		foreach (float e in Steps(duration, ease))
		{
			transform.localRotation = Quaternion.Slerp(start, target, e);
			yield return null;
		}
	}

	public static IEnumerator ScaleFrom(this Transform transform, Vector3 source, float duration)
	{
		Vector3 target = transform.localScale;
		foreach (float e in Steps(duration, Ease.Linear))
		{
			transform.localScale = source + (target - source) * e;
			yield return null;
		}
	}

	// A quadratic curve in world space from the current position through the pull of `control`.
	public static IEnumerator CurveTo(this Transform transform, Vector3 control, Vector3 target, float duration, Easer ease)
	{
		Vector3 start = transform.position;
		foreach (float e in Steps(duration, ease))
		{
			float u = 1f - e;
			transform.position = start * (u * u) + control * (2f * u * e) + target * (e * e);
			yield return null;
		}
	}
}
