/*
 * Shows a full-screen splash panel with a spinning loader; Awake picks the iPad or default splash
 * image from the device model and then shows the panel. The panel also reappears with a localized
 * lost-connection message whenever GameManager reports a disconnect. ShowSplashScreen ties the
 * spinner to panel visibility, so hiding the panel also stops the rotation. A separate beta panel
 * keeps a close callback that runs when the panel is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class SplashScreenUIManager : Singleton<SplashScreenUIManager> {

	public GameObject splashScreenPanel;
	public Text loadingText;
	public Text alternateText;
	public Transform loadingSpinnerTransform;
	public int spinnerSpeed;
	public bool spinnerSpinning = true;

	[Header("Changeable SplashScreen")]
	public Image splashScreenImage;
	public Image splashScreenImageIpad;

	[Header("Beta")]
	public GameObject betaPanel;
	private Action betaPanelOnClose;


	void Awake () {
		Debug.Log(SystemInfo.deviceModel);
		if (SystemInfo.deviceModel.Contains("iPad"))
		{
			splashScreenImageIpad.gameObject.SetActive(true);
			// The default image is switched off only on iPad; on other devices its active state is
			// left as set in the scene.
			splashScreenImage.gameObject.SetActive(false);
		}
		else
		{
			splashScreenImageIpad.gameObject.SetActive(false);
		}
		ShowSplashScreen(true);
	}

	void Update () {
		if (spinnerSpinning) {
			// The negated speed gives a negative z angle scaled by frame time, e.g. spinnerSpeed
			// 180 with a 0.02 s frame rotates by -3.6 degrees.
			loadingSpinnerTransform.Rotate (0, 0,  Time.deltaTime * -spinnerSpeed);
		}
	}

	/// <summary>
	/// Same rotation step as Update, exposed so a caller can drive the spinner by hand while a
	/// level loads asynchronously.
	/// </summary>
	public void UpdateWhileAsyncLevelLoad () {
		if (spinnerSpinning) {
			loadingSpinnerTransform.Rotate (0, 0,  Time.deltaTime * -spinnerSpeed);
		}
	}

	// subscribe to the events

	void OnEnable () {
		GameManager.onIsConnected += ConnectionStatusChanged;
	}

	void OnDisable () {
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	void ConnectionStatusChanged (bool isConnected) {
		if (!isConnected) {
			ShowSplashScreen(true);
			ChangeLoadingText("mLostConnection", "mLostConnection");
		} 
	}

	public void ShowSplashScreen (bool show) {
		splashScreenPanel.SetActive(show);
		spinnerSpinning = show;
	}
	public void CloseBetaPanel () {
		ShowBetaPanel(false);
	}
	/// <summary>
	/// The callback persists across calls: passing null keeps the earlier one, and it runs on every
	/// hide, including hides through CloseBetaPanel.
	/// </summary>
	public void ShowBetaPanel (bool show, Action onClose = null) {
		if (onClose != null)
			betaPanelOnClose = onClose;
		betaPanel.SetActive(show);
		if (!show && betaPanelOnClose != null)
			betaPanelOnClose();
	}

	public void ChangeLoadingText (string loadingTextKey, string alterantTextKey) {
		loadingText.text = I2.Loc.ScriptLocalization.Get(loadingTextKey);
		alternateText.text = I2.Loc.ScriptLocalization.Get(alterantTextKey);
	}

	public void ChangeSplashImage () {
	}
}
