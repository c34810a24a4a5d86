// Part of the stand-in for the Unity engine: UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.UI
// (Graphic, Text, Image, Button, Toggle, Slider, InputField, ScrollRect, layout groups, ...). Components keep
// their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
		public int GetListenerCount() { return listeners.Count; }
		public void RemoveAllListeners() { listeners.Clear(); }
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
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { Fire(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { Fire(arg0); }
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		bool m_RaycastTarget = true;
		Material m_Material;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		// No tweening engine: the fade lands on its target alpha at once.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
		bool m_Maskable = true;
		public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
	}


	public class Text : MaskableGraphic
	{
		string m_Text = "";
		int m_FontSize = 14;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public float preferredWidth { get { return m_Text.Length * m_FontSize * 0.5f; } }
		public float preferredHeight { get { return m_FontSize * 1.2f * (1 + m_Text.Split('\n').Length - 1); } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		Sprite m_Sprite;
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;
		bool m_PreserveAspect;
		Type m_Type;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite ?? m_Sprite; } set { m_OverrideSprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public FillMethod fillMethod { get; set; }
		public bool fillClockwise { get; set; } = true;
		public int fillOrigin { get; set; }
		// The image takes its sprite's pixel size.
		public override void SetNativeSize()
		{
			if (m_Sprite == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = m_Sprite.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public class Selectable : UIBehaviour
	{
		bool m_Interactable = true;
		Graphic m_TargetGraphic;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		// Unset, it is the Graphic on the same object, as the editor assigns when the component is added.
		public Graphic targetGraphic { get { return m_TargetGraphic ?? (go != null ? GetComponent<Graphic>() : null); } set { m_TargetGraphic = value; } }
		public Image image { get { return targetGraphic as Image; } set { m_TargetGraphic = value; } }
		public virtual bool IsInteractable() { return m_Interactable; }
		public virtual void Select() { }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		bool m_IsOn;
		ToggleEvent m_OnValueChanged = new ToggleEvent();
		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; m_OnValueChanged.Invoke(value); }
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		float m_Value, m_MinValue, m_MaxValue = 1f;
		bool m_WholeNumbers;
		SliderEvent m_OnValueChanged = new SliderEvent();
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; this.value = m_Value; } }
		public float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set
			{
				float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_WholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		string m_Text = "";
		int m_CharacterLimit;
		Text m_TextComponent;
		OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		SubmitEvent m_OnEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public OnChangeEvent onValueChange { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = value; text = m_Text; } }
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
		public bool isFocused { get; private set; }
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (m_TextComponent != null) m_TextComponent.text = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; m_OnEndEdit.Invoke(m_Text); }
		public virtual void Rebuild(CanvasUpdate update) { if (m_TextComponent != null) m_TextComponent.text = m_Text; }
	}

	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
		RectTransform m_Content;
		bool m_Horizontal = true, m_Vertical = true;
		Vector2 m_Normalized;
		Vector2 m_Velocity;
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public bool inertia { get; set; } = true;
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public Vector2 normalizedPosition
		{
			get { return m_Normalized; }
			set { if (value == m_Normalized) return; m_Normalized = value; m_OnValueChanged.Invoke(value); }
		}
		public float horizontalNormalizedPosition { get { return m_Normalized.x; } set { normalizedPosition = new Vector2(value, m_Normalized.y); } }
		public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }
		public void StopMovement() { m_Velocity = Vector2.zero; }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		Vector2 m_CellSize = new Vector2(100f, 100f), m_Spacing;
		int m_ConstraintCount = 2;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get; set; }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class ContentSizeFitter : UIBehaviour { }
	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public bool ignoreLayout { get; set; }
	}
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	public class Mask : UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
	}
	public class RectMask2D : UIBehaviour { }

	public abstract class BaseMeshEffect : UIBehaviour { }
	public class Shadow : BaseMeshEffect
	{
		Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		Vector2 m_EffectDistance = new Vector2(1f, -1f);
		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
		public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
	}
	public class Outline : Shadow { }

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public float matchWidthOrHeight { get; set; }
	}

	public class GraphicRaycaster : MonoBehaviour { }
}
