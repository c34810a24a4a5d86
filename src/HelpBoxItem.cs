/*
 * A help marker button that HelpBoxUIManager spawns over a screen element and fills with a text
 * key, position and shape. Pressing it resizes, pivots and moves the manager's single shared text
 * panel, loads the localized text and shows the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpBoxItem : MonoBehaviour 
{
	public Button helpBoxButton;

	[HideInInspector]public HelpBoxTextBoxSimplePosition helpBoxTextPos;
	[HideInInspector]public HelpBoxTextBoxShape helpBoxTextShape;

	[HideInInspector]public string textBoxContents = string.Empty;

	private Vector2 pivotBottomLeft = new Vector2(0,0);
	private Vector2 pivotMiddleLeft = new Vector2(0,0.5f);
	private Vector2 pivotTopLeft = new Vector2(0,1);
	private Vector2 pivotBottomCenter = new Vector2(0.5f,0);
	private Vector2 pivotBottomRight = new Vector2(1,0);
	private Vector2 pivotTopRight = new Vector2(1,1);
	private Vector2 pivotMiddleCenter = new Vector2(0.5f,0.5f);
	private Vector2 pivotMiddleRight = new Vector2(1,0.5f);
	private Vector2 pivotTopCenter = new Vector2(0.5f,1);

	/// <summary>
	/// Gap between the marker and the text panel's near edge for the Above and Below positions.
	/// </summary>
	private float positionOffset = 52f;



	private float textBoxWide;
	private float textBoxTall;
	private float textBox1LineHeight;
	private float textBox1WordWidth;

	// Use this for initialization
	void Start ()
	{
		// Copied once at start, so later changes to the manager's sizes reach only markers spawned
		// afterwards.
		textBoxTall = Singleton<HelpBoxUIManager>.Instance.textBoxTall;
		textBox1LineHeight = Singleton<HelpBoxUIManager>.Instance.textBox1LineHeight;
		textBox1WordWidth = Singleton<HelpBoxUIManager>.Instance.textBox1WordWidth;
	}

	public void HelpBoxButtonPressed()
	{
		// The panel is shared by all markers, so each press overwrites the size, pivot and
		// position left by the previous one.
		RectTransform _textRect = Singleton<HelpBoxUIManager>.Instance.helpBoxTextPanel.GetComponent<RectTransform>();
		Text textToUpdate = Singleton<HelpBoxUIManager>.Instance.helpBoxText;

		// The Wide shapes keep this current width, which is whatever the last press left, e.g. 120
		// after a Tall2Word press with a word width of 60.
		Vector2 originalTextSizeDelta = _textRect.sizeDelta;


		//Determine height and width by box shape
		switch(helpBoxTextShape)
		{
		case HelpBoxTextBoxShape.Tall1Word:
			// Tall shapes set width to word width times the word count, e.g. Tall3Word with the
			// manager's defaults gives 180 by 120.
			_textRect.sizeDelta = new Vector2(textBox1WordWidth, textBoxTall);
			break;
		case HelpBoxTextBoxShape.Tall2Word:
			_textRect.sizeDelta = new Vector2(textBox1WordWidth*2, textBoxTall);
			break;
		case HelpBoxTextBoxShape.Tall3Word:
			_textRect.sizeDelta = new Vector2(textBox1WordWidth*3, textBoxTall);
			break;

		case HelpBoxTextBoxShape.Wide1Line:
			// Wide shapes set height to line height times the line count, e.g. Wide3Line with the
			// default 50 gives 150.
			_textRect.sizeDelta = new Vector2(originalTextSizeDelta.x, textBox1LineHeight);
			break;
		case HelpBoxTextBoxShape.Wide2Line:
			_textRect.sizeDelta = new Vector2(originalTextSizeDelta.x, textBox1LineHeight*2);
			break;
		case HelpBoxTextBoxShape.Wide3Line:
			_textRect.sizeDelta = new Vector2(originalTextSizeDelta.x, textBox1LineHeight*3);
			break;
		case HelpBoxTextBoxShape.Wide4Line:
			_textRect.sizeDelta = new Vector2(originalTextSizeDelta.x, textBox1LineHeight*4);
			break;
		}

		//Determine pivot position by help box text position
		switch(helpBoxTextPos)
		{
		case HelpBoxTextBoxSimplePosition.Centered:
			_textRect.pivot = pivotMiddleCenter;

			// x is always 0, so the panel stays centred horizontally in its parent and only
			// follows the marker's local y.
			_textRect.localPosition = new Vector3(0,this.transform.localPosition.y);
			break;
		case HelpBoxTextBoxSimplePosition.Above:
			// A bottom-centre pivot puts the panel's lower edge offset above the marker so it
			// grows upward; Below mirrors this with a top pivot.
			_textRect.pivot = pivotBottomCenter;

			_textRect.localPosition = new Vector3(0,this.transform.localPosition.y+positionOffset);
			break;
		case HelpBoxTextBoxSimplePosition.Below:
			_textRect.pivot = pivotTopCenter;

			_textRect.localPosition = new Vector3(0,this.transform.localPosition.y-positionOffset);
			break;


		}

		// textBoxContents holds a localization key, looked up here through I2 Localization.
		textToUpdate.text = I2.Loc.ScriptLocalization.Get(textBoxContents);

		Singleton<HelpBoxUIManager>.Instance.helpBoxTextPanel.SetActive(true);
	}
}
