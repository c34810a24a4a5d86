using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snaps a horizontal ScrollRect (on the same GameObject) to one of its content children, kept
/// within minIndex..maxIndex. Setting TargetIndex glides there; after a drag the nearest allowed
/// child becomes the target, which the screen reads back on release.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnap : MonoBehaviour
{
	public int minIndex;
	public int maxIndex;
	public float snapSpeed = 10f;

	private ScrollRect scrollRect;
	private int targetIndex;

	public int TargetIndex
	{
		get
		{
			if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
			{
				targetIndex = NearestIndex();
			}
			return targetIndex;
		}
		set
		{
			targetIndex = Mathf.Clamp(value, minIndex, maxIndex);
		}
	}

	void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	void Update()
	{
		if (Input.GetMouseButton(0))
		{
			targetIndex = NearestIndex();
			return;
		}

		float target = IndexToPosition(targetIndex);
		float position = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, target, Mathf.Clamp01(snapSpeed * Time.deltaTime));
		if (Mathf.Abs(position - target) < 0.001f)
		{
			position = target;
		}
		scrollRect.horizontalNormalizedPosition = position;
	}

	/// <summary>
	/// Scrolls to the index even past maxIndex (a newly reached page), which becomes the new bound.
	/// </summary>
	public void ForceScrollToIndex(int index)
	{
		maxIndex = Mathf.Max(maxIndex, index);
		TargetIndex = index;
	}

	int PageCount()
	{
		return PageCount(scrollRect);
	}

	/// <summary>The pages of a snapping scroll: the active children of its content.</summary>
	public static int PageCount(ScrollRect scrollRect)
	{
		int count = 0;
		if (scrollRect.content == null)
		{
			return count;
		}
		foreach (Transform child in scrollRect.content)
		{
			if (child.gameObject.activeSelf)
			{
				count++;
			}
		}
		return count;
	}

	int NearestIndex()
	{
		int pages = PageCount();
		int index = Mathf.RoundToInt(Mathf.Clamp01(scrollRect.horizontalNormalizedPosition) * Mathf.Max(pages - 1, 0));
		return Mathf.Clamp(index, minIndex, maxIndex);
	}

	float IndexToPosition(int index)
	{
		int pages = PageCount();
		return pages > 1 ? Mathf.Clamp01((float)index / (pages - 1)) : 0f;
	}
}
