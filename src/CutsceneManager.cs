/*
 * Runs scripted dialogue sequences, mostly the first-time introduction, by stepping through the
 * dialogue list of a CutsceneData entry picked by its Cutscene id. PlayCutscene records the active
 * id, shows the UI and advances to the first dialogue. Each advance creates that dialogue's text
 * prefab and can fire one animation step on the character objects. Screen taps come in through
 * CutsceneBlockerPressed, and the timed hand coroutine broadcasts a PlayMaker event rather than
 * advancing directly. CloseCutscene resets the shared state (active id, dialogue index, text
 * object) once the list runs out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using HutongGames.PlayMaker;

public class CutsceneManager : Singleton<CutsceneManager> {

  public GameObject cutscene3DParentObject;
  public GameObject textFXCamera, backgroundFade;
  
  [Header("Layers")]
  public GameObject cutscenePanel;
  public Text dialogueText;
  public GameObject swirlingBackground;
  
  [Header("Characters")]
  public GameObject characterHorus;

  public GameObject characterHorusEyes;
  public GameObject characterHorusHand;
  public GameObject characterStar;
  public GameObject characterStarEyes;
  public GameObject characterHandSymbol;
  public Image characterHandSymbolImage;
	public Image characterWhiteFlashImage;
  public Renderer characterLeadercard;
  public GameObject characterLeadercardReceivedPanel;
  public Image characterLeadercardImage;
  public Mask characterLeadercardImageMask;
	public Image characterLeadercardImageMaskImage;
  public Text characterLeadercardNameText;
  public GameObject characterFoundText;
  
  [Header("Account Created")]
  public GameObject accountCreatedPanel;
  public Text accountCreatedPlayerNameText;
	
	[Header("Cutscene Master List")]
	public CutsceneData[] cutscenes;
	
	[Header("Cutscene Audio")]
	public AudioClip handAudio;
	public AudioClip openEyesAudio;
	
  /// <summary>
  /// Cutscene.None marks that no sequence is running; CloseCutscene sets it back after every run.
  /// </summary>
  private Cutscene activeCutscene = Cutscene.None;
	/// <summary>
	/// Starts at -1 so the first increment in DisplayNextDialogue lands on dialogue 0;
	/// CloseCutscene puts it back to -1 for the next run.
	/// </summary>
	private int currentDialogue = -1;
	
	/// <summary>
	/// Set per cutscene in PlayCutscene and read by ShowCutsceneUI, so it must be set before the UI
	/// is shown for the text effect camera to follow along.
	/// </summary>
	private bool showTextFx = false;
	/// <summary>
	/// The instantiated text prefab of the dialogue on screen; ShowDialogue destroys the old one
	/// before creating a new one, so that path keeps at most one alive.
	/// </summary>
	private GameObject dialogueTextFxBuffer = null;

  void Awake() {
		// Falls back to a scene search when the inspector reference is empty: the "CutsceneScreen"
		// object is found first, then its "CutscenePanel" child is taken as the panel.
		if(cutscenePanel == null) {
			cutscenePanel = GameObject.Find("CutsceneScreen");
			if(cutscenePanel == null) {
				Debug.LogError("Cutscene Panel is missing!");
			} else {
				cutscenePanel = cutscenePanel.transform.Find("CutscenePanel").gameObject;
			}
		}
  }
  
  public void ShowCutsceneUI(bool show) {
      cutscenePanel.SetActive(show);
      cutscene3DParentObject.SetActive(show);

      // The text effect camera is only switched when the active cutscene uses text effects, so
      // other cutscenes leave it as it was.
      if (showTextFx)
      {
          textFXCamera.SetActive(show);
      }
  }
  public void DebugCutscene() {
    PlayCutscene (Cutscene.FTUE_Introduction);
  }

  public void PlayCutscene(Cutscene cutsceneToPlay) {
		activeCutscene = cutsceneToPlay;

	    if (activeCutscene == Cutscene.FTUE_Introduction)
		{
            showTextFx = true;
        }
	    else
		{
            showTextFx = false;
        }
	  
    // showTextFx has already been set above, which ShowCutsceneUI relies on.
    ShowCutsceneUI (true);
    DisplayNextDialogue ();
  }
  
  public void CloseCutscene() {
    // Introduction-only cleanup: releases the leader card sprite loaded by the ShowLeaderCard
    // step, hides the card and account panels and tells PlayMaker state machines the intro is
    // done.
    if (activeCutscene == Cutscene.FTUE_Introduction) {
			Resources.UnloadAsset(characterLeadercardImage.sprite);
			characterLeadercardReceivedPanel.SetActive(false);
			accountCreatedPanel.SetActive(false);
			
      PlayMakerFSM.BroadcastEvent ("IntroCutsceneCompleted");
    }

	if (dialogueTextFxBuffer != null)
	{
		Destroy(dialogueTextFxBuffer);
	}
	
    activeCutscene = Cutscene.None;
		currentDialogue = -1;
  }
  
  /// <summary>
  /// Handles a tap on the cutscene blocker in two stages: if any text effect is still animating,
  /// the tap jumps every playing effect to its end state and does not advance; only a tap with
  /// nothing playing moves to the next dialogue.
  /// </summary>
  public void CutsceneBlockerPressed() {
		bool fxPlaying = false;
		
		//Get all TextFx's and detect if they are still playing, if so set them to stop
		if(dialogueTextFxBuffer != null) {
			TextFx.LegacyContent.EffectManager[] tfx = dialogueTextFxBuffer.GetComponentsInChildren<TextFx.LegacyContent.EffectManager>();
			foreach(TextFx.LegacyContent.EffectManager effect in tfx) {
				if(effect.Playing) {
					fxPlaying = true;
					effect.SetEndState();
				}
			}
		}
		//If the text is not playing, go show next dialog
		if(!fxPlaying) {
			DisplayNextDialogue();
		}
  }
  
  
  /// <summary>
  /// Advances the index, then either shows that dialogue or closes the cutscene. For a cutscene
  /// with three dialogues: PlayCutscene shows index 0, two taps show 1 and 2, and the third tap
  /// makes the index 3, which is not below the length 3, so CloseCutscene runs.
  /// </summary>
  public void DisplayNextDialogue() {
    //Goes to next dialogue in queue
		currentDialogue++;
		
		//Read the dialogue data based on the cutscene and step
		int lookupCutscene = GetCutsceneIndexByID(activeCutscene);
		// No CutsceneData entry matches the active id, so nothing is shown, but the index has
		// still been incremented.
		if(lookupCutscene == -1) {
			return;
		}
		
		if(currentDialogue >= cutscenes[lookupCutscene].dialogues.Length) {
			CloseCutscene();
			return;
		} else {
			if(lookupCutscene != -1) {
				ShowDialogue(cutscenes[lookupCutscene].dialogues[currentDialogue]);
				// The animation step is optional per dialogue; None means the dialogue shows text
				// only.
				if(cutscenes[lookupCutscene].dialogues[currentDialogue].anim != CutsceneAnimation.None) {
					ShowCutsceneAnimation(cutscenes[lookupCutscene].dialogues[currentDialogue].anim);
				}
			}
		}
  }
	
	/// <summary>
	/// Applies one animation step to the scene objects. Steps change object visibility, transforms
	/// and tweens and do not undo each other, so they assume the order in which the dialogue data
	/// lists them.
	/// </summary>
	private void ShowCutsceneAnimation(CutsceneAnimation currentCutsceneStep) {
		Card card;
		switch(currentCutsceneStep) {
		  //STAR SHOW SMALL
		  case CutsceneAnimation.Introduction_ShowStar:
			characterHorus.SetActive(false);
			characterStar.SetActive(true);
			
			iTween.FadeFrom(characterStar, 0, 2.5f);
			
			characterStar.transform.localPosition = new Vector3(-8f, 10f, 0);
			characterStar.transform.localScale = new Vector3(.35f, .35f, .35f);
			characterStarEyes.SetActive(true);
			break;
		  case CutsceneAnimation.Introduction_ZoomInStar:
			characterStar.transform.localScale = Vector3.one;
			characterStar.transform.localPosition = new Vector3(0f, -.1f, 0);
			break;
		  
		  //HORUS APPEARS
		  case CutsceneAnimation.Introduction_ShowHorus:
			characterHorus.SetActive(true);
			characterHorusEyes.SetActive(false);
			characterHorusHand.SetActive(false);
			
			iTween.FadeFrom(characterHorus, 0, 1f);
			
			break;
		  case CutsceneAnimation.Introduction_HorusHandSequence:
			StartCoroutine(HorusHandSequence());
			  
			break;
		  case CutsceneAnimation.Introduction_FadeOutHorus:
			iTween.FadeTo(characterHorus, iTween.Hash("alpha", 0f, "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad));
			iTween.ScaleTo(characterHorus, iTween.Hash("scale", new Vector3(.8f, .8f, 1f), "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad));
			
			break;
		  
		  //ENTER NAME PHASE, STAR FADE OUT LITTLE
		  case CutsceneAnimation.Introduction_ShowEnterName:
			//show enter name screen
			EnterNameUIManager.Instance.ShowEnterNameScreen(true);
			iTween.FadeTo(characterStar, iTween.Hash("alpha", .43f, "time", 1.5f, "delay", 1f, "easetype", iTween.EaseType.easeInOutQuad));
			characterHandSymbolImage.gameObject.SetActive(false);
			characterWhiteFlashImage.gameObject.SetActive(false);
			break;
		  
		  case CutsceneAnimation.Introduction_ShowLeaderCharacter:
			characterStar.SetActive(false);
			characterHandSymbol.SetActive(false);
			characterHandSymbolImage.gameObject.SetActive(false);
			characterWhiteFlashImage.gameObject.SetActive(false);
			
			// The range icon comes from the player's leader card, looked up in the master deck by
			// its card id.
			Singleton<TutorialManager>.Instance.UpdateRangeIcon((int)SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID].range);
			break;
		  
		  //RECEIVED LEADER ONLY
		  case CutsceneAnimation.Introduction_ShowLeaderCard:
			// Releases the texture on the leader card renderer before it is hidden and the 2D
			// panel takes its place.
			Resources.UnloadAsset(characterLeadercard.material.mainTexture);
			
			characterLeadercard.gameObject.SetActive(false);
			card = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID];
			Singleton<TutorialManager>.Instance.UpdateRangeIcon((int)card.range);
			characterLeadercardReceivedPanel.SetActive(true);
			characterLeadercardImageMask.enabled = false;
			characterLeadercardImageMaskImage.enabled = false;
			// The sprite path is built from the card's file name plus a size suffix: a file name
			// "abc" loads "CardImages/abc_512". CloseCutscene unloads this sprite.
			characterLeadercardImage.sprite = Resources.Load<Sprite>("CardImages/" + card.fileName + "_512");
			characterLeadercardNameText.text = card.cardName;
			break;
		  
		  case CutsceneAnimation.Introduction_ShowPlayerProfile:
			// Reuses the leader card panel as the profile view: the name is cleared, the mask is
			// turned on and the account panel shows the player's name.
			characterLeadercardNameText.text = string.Empty;
			characterFoundText.SetActive(false);
			characterLeadercardImageMask.enabled = true;
			characterLeadercardImageMaskImage.enabled = true;
			accountCreatedPanel.SetActive(true);
			accountCreatedPlayerNameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;

			break;
		}

	}
	private void DelayedShowSmallHandIcon() {
		// Destroys the current dialogue text object directly, outside ShowDialogue.
		Destroy(dialogueTextFxBuffer);
	}
	/// <summary>
	/// Timed hand animation of about 6.5 seconds: hand shown, after 1s a white flash fades out over
	/// 0.5s as the symbol fades in over 1s with sound, then the symbol fades out, and after 2 more
	/// seconds Horus's eyes open while the star's close.
	/// </summary>
	IEnumerator HorusHandSequence() {
		
		
		characterHorusHand.SetActive (true);
		
		yield return new WaitForSeconds(1);
		
		characterWhiteFlashImage.color = Color.white;
		characterWhiteFlashImage.CrossFadeAlpha (0, 0.5f, true);
		characterHandSymbol.SetActive (true);
		SingletonPersistent<AudioManager>.Instance.PlaySoundEffect (this.handAudio);
		characterHandSymbolImage.CrossFadeAlpha (1, 1, true);
		
		characterHorusHand.SetActive (false);
		
		PlayMakerFSM.BroadcastEvent ("HideParticles");
		
		yield return new WaitForSeconds(1);
		
		characterHandSymbolImage.CrossFadeAlpha (0, 1, true);
		
		yield return new WaitForSeconds(2);
		
		//eye open
		SingletonPersistent<AudioManager>.Instance.PlaySoundEffect (this.openEyesAudio);
		
		characterHorusEyes.SetActive (true);
		characterStarEyes.SetActive (false);
		
		yield return new WaitForSeconds(2.5f);
		
		//resume dialog
		
		PlayMakerFSM.BroadcastEvent ("DisplayNextDialogue");
	}
	
  void ChangeStarBlur(float newValue) {
  }
  
  void DisableStarBlur() {
    DisplayNextDialogue ();
  }
  
  public void ConnectToFacebookButtonPressed() {
    Debug.Log ("Connect with FB");
    SingletonPersistent<SocialManager>.Instance.CallFBLogin (SavePlayersFacebookToken, null);
  }
  
  public void ConnectAsGuest() {
    Debug.Log ("Connect as Guest");
    SingletonPersistent<GameManager>.Instance.TutorialCompleted ();
  }
  
  /// <summary>
  /// Stores the social login user id under "token" and the connect type, flushes them to disk, then
  /// runs the same completion path as a guest.
  /// </summary>
  public void SavePlayersFacebookToken() {
    PlayerPrefs.SetString ("token", SingletonPersistent<SocialManager>.Instance.GetFBUserID ());
    PlayerPrefs.SetString ("connect", "facebook");
    PlayerPrefs.Save ();
    ConnectAsGuest ();
  }
  
  /// <summary>
  /// Lets outside callers, such as PlayMaker actions, trigger the leader card step without a
  /// dialogue entry, adding a win sound.
  /// </summary>
  public void ShowCutsceneLeaderCard() {
    ShowCutsceneAnimation (CutsceneAnimation.Introduction_ShowLeaderCard);
    SingletonPersistent<AudioManager>.Instance.PlayAudioEffectWithVolume("eventBattleWin", 0.3f);
    Debug.Log ("Show cutscene leader card");
  }
	
	public void ShowCutsceneFacebook() {
		ShowCutsceneAnimation(CutsceneAnimation.Introduction_ShowPlayerProfile);
  }
  
	public void ShowStarCameraBlur(bool show) {
  }
  
  public void StarTweenFadeFrom() {
    iTween.FadeFrom(characterStar, 0, 2.5f);
  }
  
  public void HorusTweenFadeFrom() {
    iTween.FadeFrom(characterHorus, 0, 1f);
  }
  
  public void BeginHorusHandSequence() {
    StartCoroutine (HorusHandSequence());
  }
  
  public void FadeOutHorus() {
    // Same tween as the FadeOutHorus animation step: alpha to 0 and scale to 0.8 over 1.5s after a
    // 0.5s delay.
    iTween.FadeTo(characterHorus, iTween.Hash("alpha", 0f, "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad));
    iTween.ScaleTo(characterHorus, iTween.Hash("scale", new Vector3(.8f, .8f, 1f), "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad));
  }
  
  public void ShowEnterNameUI(bool show) {
    EnterNameUIManager.Instance.ShowEnterNameScreen(show);
  }
  
  private void ShowDialogue(DialogueData data) {
	if (dialogueTextFxBuffer != null)
	{
		Destroy(dialogueTextFxBuffer);
	}

	// A dialogue without a text prefab still clears the previous text, leaving the screen empty.
	if(data.textDialogue != null) {
		dialogueTextFxBuffer = (GameObject)Instantiate(data.textDialogue);
	}
  }
	
	/// <summary>
	/// Linear scan returning the first entry whose id matches, or -1; with duplicate ids, later
	/// entries are never reached.
	/// </summary>
	private int GetCutsceneIndexByID(Cutscene c) {
		for(int i = 0; i < cutscenes.Length; i++) {
			if(cutscenes[i].cutsceneId == c) {
				return i;
			}
		}
		
		return -1;
	}
}
