/*
 * Runs the 3D home-screen backdrop: while the mandala is active, Update spins its rings every
 * frame, and ShowHomeScreenBackground switches the camera, the backdrop and the tagged particle
 * emitters together. ZoomIntoBattle and ZoomIntoHome check the shared state field and start
 * coroutines that move the tents and waves through Auto.MoveTo. Each zoom then fades the starred
 * background's alpha out or in. Awake must cache the wave and tent positions before any zoom moves
 * them, and Start caches the material tint that both fade coroutines reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public struct GridPosition
{
	public int row;
	public int column;
	
	public GridPosition(int _row, int _column)
	{
		this.row = _row;
		this.column = _column;
	}
}

public struct BattleRewards
{
	public int xp;
	public int coins;
	public int gems;
	public int stackCardID;
	public int stackCardQuantity;
	public int creaturePieceID;
	public int characterCardID;
	public int shopItemID;
	public int ticketID;

	public BattleRewards(int _xp, int _coins, int _gems, int _stackCardID, int _stackCardQuantity, int _creaturePiece,
						 int _characterCardID, int _shopItemID, int _ticketID)
	{
		this.xp = _xp;
		this.coins = _coins;
		this.gems = _gems;
		this.stackCardID = _stackCardID;
		this.stackCardQuantity = _stackCardQuantity;
		this.creaturePieceID = _creaturePiece;
		this.characterCardID = _characterCardID;
		this.shopItemID = _shopItemID;
		this.ticketID = _ticketID;
	}
}

public struct CardGridTransform
{
	public Card myCard;
	public Transform myTransform;
	
	public CardGridTransform(Card card, Transform trans)
	{
		this.myCard = card;
		this.myTransform = trans;
	}
}

public class HomeScreenBackgroundManager : Singleton<HomeScreenBackgroundManager>
{
	// Background
	[Header("3D Background")]
	public GameObject homeScreenCamera;
	public GameObject homeScreenBackground;
	public Transform skyboxCameraTransform;
	public GameObject newStarredBackgroundPurple;
	private Material newStarredBackgroundPurpleMaterial; 
	private Color newStarredBackgroundPurpleTint;


	// Camera
	[Header("Tents")]
	public Transform tents;
	public Transform tentsZoomedInPosition;
	private Vector3 tentsStartPos;
	private Vector3 tentsEndPos;

	// Waves
	[Header("Wave Animation")]
	public Transform frontWave;
	public Transform[] waves;
	public float waveMoveTime;
	private Vector3 waveStartPos;
	private Vector3 waveEndPos;
	private float[] waveTimer;
	public AnimationCurve waveMotionCurve;
	private Vector3 frontWaveStartPos;
	/// <summary>
	/// Starts at Home, so the first ZoomIntoBattle is accepted and ZoomIntoHome returns false; None
	/// marks a running zoom and blocks both calls.
	/// </summary>
	private HomeScreenBackgroundManager.State state = HomeScreenBackgroundManager.State.Home;
	private Vector3 waveDropPos;
	private float waveMoveRate = 1f;

	// Mandala
	[Header("Mandala Animation")]
	public GameObject mandala;
	public Transform[] mandalaRings;
	public float[] mandalaRingTurnSpeed;

	// Zoom in/out
	[Header("Zoom In/Out Animation")]
	public float cameraZoomInTime;
	public AnimationCurve cameraZoomInCurve;
	public AnimationCurve cameraZoomOutCurve;
	public float waveDropTime;
	public float waveDropDelay;
	public float waveRiseTime;
	public float waveRiseDelay;
	public AnimationCurve waveDropCurve;
	public AnimationCurve waveRiseCurve;
	public float delayBeforeBattleStart;
	public GameObject[] particleEmitters;

	// Fading to battle background
	[Range(0.1f,1f)] public float fadeSpeed = 1f;

	public enum State
	{
		None,
		Home,
		Battle
	}

	/// <summary>
	/// Needs at least one wave. waves[0] and the last wave give the two ends of the wave path, and
	/// waveDropPos sits 75 units below the last one.
	/// </summary>
	private void Awake() 
	{ 
		waveStartPos = waves[0].localPosition;
		waveEndPos = waves[waves.Length - 1].localPosition;
		waveDropPos = waveEndPos - new Vector3(0,75);
		frontWaveStartPos = frontWave.localPosition;
		waveTimer = new float[waves.Length];
		ResetWaveTimers();
		tentsStartPos = tents.localPosition;
		tentsEndPos = tentsZoomedInPosition.localPosition;
	}

	void Start() 
	{
		if (skyboxCameraTransform != null) 
		{
			skyboxCameraTransform.gameObject.SetActive(true);
			Input.gyro.enabled = true;
		}
		
		// Reading .material gives this renderer its own material instance, so the fades change
		// only this object; the cached tint keeps its RGB while alpha varies.
		newStarredBackgroundPurpleMaterial = newStarredBackgroundPurple.GetComponent<Renderer>().material;
		newStarredBackgroundPurpleTint = newStarredBackgroundPurpleMaterial.color;
		// Replaces any emitters set in the inspector with every object carrying this tag at
		// startup; each needs a ParticleSystem, or the start and stop calls throw on null.
		particleEmitters = GameObject.FindGameObjectsWithTag("3DHomeScreenParticles");
	}
	
	private void Update()
	{
		if (mandala.activeSelf)
		{
			// mandalaRingTurnSpeed needs at least as many entries as mandalaRings; each ring turns
			// about its local y axis at its own degrees per second.
			for (int i = 0; i < mandalaRings.Length; i++)
				{
					mandalaRings[i].Rotate(0, mandalaRingTurnSpeed[i] * Time.deltaTime, 0);
				}
		}
	}

	public void HomeScreenParticlesStart()
	{
		foreach (var particle in particleEmitters)
		{
			var fire = particle.gameObject.GetComponent<ParticleSystem>();
			fire.Play(true);
			fire.gameObject.SetActive(true);
		}
	}

	public void HomeScreenParticlesStop()
	{
		foreach (var particle in particleEmitters)
		{
			var fire = particle.gameObject.GetComponent<ParticleSystem>();
			fire.Stop(true);
			fire.gameObject.SetActive(false);
		}
	}

	public void ShowHomeScreenBackground(bool show)
	{
		homeScreenCamera.SetActive(show);
		homeScreenBackground.SetActive(show);
		if (show) 	{ HomeScreenParticlesStart();} 
		else 		{ HomeScreenParticlesStop();}
	}

	private void ResetWaveTimers()
	{
		// We set the wave timer for each wave to its array index over the number of waves multiplied by the total time so they
		// are perfectly out of phase.

		for (int i = 0; i < waves.Length; i++)
		{
			// Example: with 4 waves and waveMoveTime 2, the timers are 0, 0.5, 1 and 1.5.
			waveTimer[i] = (((float)i / (float)waves.Length) * waveMoveTime);
		}
	}

	/// <summary>
	/// Returns false without doing anything if the scene is already in battle or a zoom is still
	/// running. Returns true once the animation has started.
	/// </summary>
	public bool ZoomIntoBattle()
	{
		if (state != State.Battle && state != State.None)
		{
			StartCoroutine(ZoomIntoBattleAnim());
			return true;
		}
		return false;
	}

	IEnumerator ZoomIntoBattleAnim()
	{
		// State.None blocks a second zoom in either direction while this one runs.
		state = State.None;
		mandala.SetActive(true); 

		// The tents start moving in at once, and the waves wait waveDropDelay before they drop.
		StartCoroutine(Auto.MoveTo(tents, tentsEndPos, cameraZoomInTime,new Easer(cameraZoomInCurve.Evaluate)));

		yield return new WaitForSeconds(waveDropDelay);

		List<Transform> tempSortList = new List<Transform>(waves);
		// Orders the waves farthest from waveEndPos first, so the reverse loop below drops the
		// nearest wave first.
		tempSortList.Sort((a, b) => Vector3.Distance(b.localPosition,waveEndPos).CompareTo(Vector3.Distance(a.localPosition, waveEndPos)));
		StartCoroutine(Auto.MoveTo(frontWave, waveDropPos, waveDropTime, new Easer(waveDropCurve.Evaluate)));

		for (int i = tempSortList.Count - 1; i >= 0; i--)
		{
			StartCoroutine(Auto.MoveTo(tempSortList[i], waveDropPos, waveDropTime,new Easer(waveDropCurve.Evaluate)));
			// The gaps shrink for farther waves: with 3 waves and waveDropDelay 0.6 they are 0.2,
			// 0.3 and then 0.6 seconds.
			yield return new WaitForSeconds(waveDropDelay/(i+1));
		}

		// Waits out the rest of the drop before the tents and waves are hidden.
		yield return new WaitForSeconds(waveDropTime - waveDropDelay);

		tents.gameObject.SetActive(false);

		for (int i = 0; i < tempSortList.Count; i++) {tempSortList[i].gameObject.SetActive(false);}

		state = State.Battle;
		StartCoroutine(newStarredBackgroundAlphaFadeOut());
	}

	public bool ZoomIntoHome()
	{
		if (state != State.Home && state != State.None)
		{
			StartCoroutine(ZoomIntoHomeAnim());
			return true;
		}
		
		return false;
	}

	IEnumerator ZoomIntoHomeAnim()
	{
		// The fade-in runs alongside the waves rising, not before them.
		StartCoroutine(newStarredBackgroundAlphaFadeIn());
		state = State.None;
		StartCoroutine(Auto.MoveTo(frontWave, frontWaveStartPos, waveDropTime, new Easer(waveRiseCurve.Evaluate)));
		// Resetting the timers first sends each wave back to its phased spot on the path, not to
		// the point it dropped from.
		ResetWaveTimers();

		for (int i = 0; i < waves.Length; i++)
		{
			waves[i].gameObject.SetActive(true);
			// waveTimer[i]/waveMoveTime lies in [0,1), for example 0.25 for the second of four
			// waves, and waveMotionCurve maps it between the two path ends.
			Vector3 pos = Vector3.Lerp(waveStartPos, waveEndPos, waveMotionCurve.Evaluate((waveTimer[i] / waveMoveTime)));
			StartCoroutine(Auto.MoveTo(waves[i], pos, waveRiseTime,new Easer(waveRiseCurve.Evaluate)));
			// The gaps grow toward waveRiseDelay: with a delay of 0.6 they are 0, 0.3, 0.4 and
			// 0.45 seconds.
			yield return new WaitForSeconds(waveRiseDelay - (waveRiseDelay/(i+1)));
		}

		yield return new WaitForSeconds(waveDropDelay);

		tents.gameObject.SetActive(true);
		// Yielding on this move keeps state at None until the tents are back, so no zoom is
		// accepted sooner.
		yield return StartCoroutine(Auto.MoveTo(tents, tentsStartPos, cameraZoomInTime, new Easer(cameraZoomOutCurve.Evaluate)));

		waveMoveRate = 0;

		mandala.SetActive(false);
		state = State.Home;
	}

	IEnumerator newStarredBackgroundAlphaFadeOut()
	{
		float alpha = 1f;
		// The loop stops on the first frame alpha reaches 0 or less, so the last value written can
		// sit slightly below 0.
		while (alpha > 0f)
		{
			alpha -= fadeSpeed * Time.deltaTime;
			newStarredBackgroundPurpleMaterial.color = new Color(newStarredBackgroundPurpleTint.r, newStarredBackgroundPurpleTint.g, newStarredBackgroundPurpleTint.b, alpha);
			yield return null;
		}
	}

	IEnumerator newStarredBackgroundAlphaFadeIn()
	{
		float alpha = 0f;
		while (alpha < 1f)
		{
			alpha += fadeSpeed * Time.deltaTime;
			newStarredBackgroundPurpleMaterial.color = new Color(newStarredBackgroundPurpleTint.r, newStarredBackgroundPurpleTint.g, newStarredBackgroundPurpleTint.b, alpha);
			yield return null;
		}
	}
}
