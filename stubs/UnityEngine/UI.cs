// Part of the stand-in for the Unity engine: UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.UI
// (Graphic, Text, Image, Button, Toggle, Slider, InputField, ScrollRect, layout groups, ...). Components keep
// their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
		protected void Fire(params object[] args)
		{
			foreach (var d in listeners.ToArray())
			{
				try { d.DynamicInvoke(args); }
				catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { Fire(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
		// No tweening engine: the fade lands on its target alpha at once.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }


	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		// The image takes its sprite's pixel size.
		public override void SetNativeSize()
		{
			if (sprite == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class Selectable : UIBehaviour
	{
		Graphic m_TargetGraphic;
		// Unset, it is the Graphic on the same object, as the editor assigns when the component is added.
		public Graphic targetGraphic { get { return m_TargetGraphic ?? (go != null ? GetComponent<Graphic>() : null); } set { m_TargetGraphic = value; } }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		/// <summary>
		/// This is a plain stored flag; in Unity, setting isOn also notifies the toggle group and
		/// fires onValueChanged.
		/// </summary>
		public bool isOn { get; set; }
	}

	public class Slider : Selectable
	{
		float m_Value;
		/// <summary>
		/// The value is clamped to a fixed 0 to 1 here. Unity's Slider clamps to its minValue and
		/// maxValue (0 and 1 by default) and fires onValueChanged.
		/// </summary>
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		string m_Text = "";
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public virtual void Rebuild(CanvasUpdate update) { }
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		/// <summary>
		/// This value is only stored; in Unity it is read from and written to the content's
		/// position inside the viewport.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour { }
	public class GridLayoutGroup : LayoutGroup
	{
		int m_ConstraintCount = 2;
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }
	}

	public class Mask : UIBehaviour { }

	public abstract class BaseMeshEffect : UIBehaviour { }
	public class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}

	public class GraphicRaycaster : MonoBehaviour { }
}
