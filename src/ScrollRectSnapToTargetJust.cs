using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pages a horizontal ScrollRect (on the same GameObject) one content child at a time: after a
/// drag it settles on the nearest page, JumpToIndex moves there at once, and every change of page
/// is reported through onIndexChange.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnapToTargetJust : MonoBehaviour
{
	public Action<int> onIndexChange;
	public float snapSpeed = 10f;

	private ScrollRect scrollRect;
	private int currentIndex = -1;
	private int targetIndex;

	void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	void Update()
	{
		int pages = ScrollRectSnap.PageCount(scrollRect);
		if (pages <= 1)
		{
			return;
		}

		if (Input.GetMouseButton(0))
		{
			// While dragging, the page under the view becomes the one to settle on.
			targetIndex = NearestIndex(pages);
		}
		else
		{
			float target = IndexToPosition(targetIndex, pages);
			float position = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, target, Mathf.Clamp01(snapSpeed * Time.deltaTime));
			if (Mathf.Abs(position - target) < 0.001f)
			{
				position = target;
			}
			scrollRect.horizontalNormalizedPosition = position;
		}

		ReportIndex(NearestIndex(pages));
	}

	public void JumpToIndex(int index)
	{
		int pages = ScrollRectSnap.PageCount(scrollRect);
		targetIndex = Mathf.Clamp(index, 0, Mathf.Max(pages - 1, 0));
		scrollRect.horizontalNormalizedPosition = IndexToPosition(targetIndex, pages);
		ReportIndex(targetIndex);
	}

	/// <summary>
	/// Forgets the page reached, so the next page shown is reported again.
	/// </summary>
	public void Clear()
	{
		currentIndex = -1;
		targetIndex = 0;
	}

	void ReportIndex(int index)
	{
		if (index != currentIndex)
		{
			currentIndex = index;
			if (onIndexChange != null)
			{
				onIndexChange(index);
			}
		}
	}

	int NearestIndex(int pages)
	{
		return Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(scrollRect.horizontalNormalizedPosition) * (pages - 1)), 0, pages - 1);
	}

	float IndexToPosition(int index, int pages)
	{
		return pages > 1 ? (float)index / (pages - 1) : 0f;
	}
}
