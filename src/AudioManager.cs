/*
 * A persistent singleton that owns the music sources, the mixer snapshots and named AudioEffect
 * slots. Awake reflects over the public AudioEffect fields and builds a lookup, so
 * PlayAudioEffect("cardKilled") plays the field with that name. Each music method may start a
 * source and then moves the mixer to its snapshot; all of them except intro do nothing in the
 * tutorial scene. Mute state is kept in the "music" PlayerPrefs key and applied through exposed
 * mixer parameters.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : SingletonPersistent<AudioManager> {
	public AudioSource bgmMain;
	public AudioSource bgmBattle;
	public AudioSource bgmAbilitiesCasting;
	public AudioSource bgmIntro;
	public AudioSource bgmQuest;
	public AudioSource bgmPlayerMatching;
	public AudioSource stingSource;
	public AudioSource sfxSource;
	public AudioMixer audioMixer;
	public AudioMixerSnapshot audioSnapshotMain;
	public AudioMixerSnapshot audioSnapshotBattle;
	public AudioMixerSnapshot audioSnapshotAbilitiesCasting;
	public AudioMixerSnapshot audioSnapshotIntro;
	public AudioMixerSnapshot audioSnapshotQuest;
	public AudioMixerSnapshot audioSnapshotPlayerMatching;
	public AudioMixerSnapshot audioSnapshotBattleResult;
	
	[Header("Stingers")]
	public AudioEffect soulCardSting;
	public AudioEffect questKeySting;
	public AudioEffect pvpWinSting;
	public AudioEffect pvpLoseSting;
	
	[Header("Battle")]
	public AudioEffect cardsAppearing;
	public AudioEffect questBattleButton;
	public AudioEffect cardKilled;
	public AudioEffect pathCleared;
	public AudioEffect winBattleKeyRevealed;
	public AudioEffect eventBattleWin;
	public AudioEffect loseBattle;
	public AudioEffect pointsParticle;
	public AudioEffect candyParticle;
	public AudioEffect playerLevelUp;
		
	[Header("Projectiles")]
	public AudioEffect[] factionProjectileFire;
	public AudioEffect[] factionProjectileHit;
	public AudioEffect soulCardProjectileFire;
	public AudioEffect soulCardProjectileHit;
	public AudioEffect creatureProjectileFire;
	public AudioEffect creatureProjectileHit;
	
	[Header("Abilities")]
	public AudioEffect buffsCasted;
	public AudioEffect buffsHit;
	public AudioEffect hexesCasted;
	public AudioEffect hexesHit;
	
	[Header("UI")]
	public AudioEffect menuButtonPressed;
	public AudioEffect submenuButtonPressed;
	public AudioEffect purchaseButtonPressed;
	public AudioEffect nextButtonPressed;
	public AudioEffect backButtonPressed;
	public AudioEffect creatureKeySelected;
	public AudioEffect genericConfirm;
	public AudioEffect genericDeny;
	public AudioEffect candyGained;
	public AudioEffect fishHeadsGained;
	
	public AudioEffect cardPackOpening;
	public AudioEffect cardPackCardReveal;
	public AudioEffect cardEnhanced;
	public AudioEffect cardCombined;
	public AudioEffect deckPickUpCard;
	public AudioEffect deckPlaceCard;
	public AudioEffect bigCardSwipe;
	
	public float transitionTime = 1.3f;
	public float transitionTimeAbilitiesToBattle = 0.5f;
	/// <summary>
	/// Start overwrites this with false and then applies the saved preference.
	/// </summary>
	public bool isMute = true;
	
	/// <summary>
	/// Ordinal comparison makes lookups exact and case-sensitive, so names must match the field
	/// names letter for letter.
	/// </summary>
	private Dictionary<string, AudioEffect> effectLookup = new Dictionary<string, AudioEffect>(StringComparer.Ordinal);

	void Awake() {
        // Only public instance fields of exactly type AudioEffect are added; the AudioEffect[]
        // projectile fields stay out of the lookup. Field names are unique, so Add never meets a
        // duplicate key.
        var fields = GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        for (int i = 0; i < fields.Length; ++i) {
            if (fields[i].FieldType == typeof(AudioEffect)) {
                effectLookup.Add(fields[i].Name, (AudioEffect)fields[i].GetValue(this));
            }
        }
        DontDestroyOnLoad(this.gameObject);
    }
	
    void Start() {
        // A missing key defaults to 1, so the music plays on first launch.
        int musicPrefs = PlayerPrefs.GetInt("music", 1);
        // isMute is cleared before muting, so the mixer is changed only when the saved value is 0;
        // otherwise the mixer keeps its current levels.
        isMute = false;
        if(musicPrefs == 0) {
            ToggleMusicMute(true);
        }
    }

    public void BeginAbilitiesCastingMusic() {
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;
    	
    	bgmAbilitiesCasting.Play();
    	audioSnapshotAbilitiesCasting.TransitionTo(transitionTime);
    }

    public void BeginBattleMusic() 
    {
    	// Don't change the volume into battle music if this is the tutorial
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;


    	bgmBattle.Play();
    	// Uses the shorter transitionTimeAbilitiesToBattle (0.5 s by default) in place of
    	// transitionTime (1.3 s).
    	audioSnapshotBattle.TransitionTo(transitionTimeAbilitiesToBattle);
    }

    public void BeginMainMusic(bool restartMusic = false) 
    {
    	// Don't change the volume into main music if this is the tutorial
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;

		// With restartMusic false, only the snapshot changes and the source is left as it is.
		if(restartMusic) bgmMain.Play();
		
		audioSnapshotMain.TransitionTo(transitionTime);
    }

    /// <summary>
    /// The only music method without the tutorial check, so intro music also changes in the
    /// tutorial.
    /// </summary>
    public void BeginIntroMusic(bool restartMusic = false) 
    {
		if(restartMusic) bgmIntro.Play();

    	audioSnapshotIntro.TransitionTo(transitionTime);
    }

    public void BeginQuestingMusic(bool restartMusic = false) 
    {
    	// Don't change the volume into Quest Music if this is the tutorial
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;
		
		if(restartMusic) bgmQuest.Play();

    	audioSnapshotQuest.TransitionTo(transitionTime);
    }

    public void BeginPlayerMatchingMusic() 
    {
    	if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;
    	
    	bgmPlayerMatching.Play();
    	audioSnapshotPlayerMatching.TransitionTo(transitionTime);
    }

	public void PlayPVPWinSting()
	{
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;
		
		// The snapshot change starts before the sting plays, so both run at once.
		audioSnapshotBattleResult.TransitionTo(transitionTime);
    	pvpWinSting.Play();
	}

	public void PlayPVPLoseSting()
	{
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) return;
		
		audioSnapshotBattleResult.TransitionTo(transitionTime);
    	pvpLoseSting.Play();
	}
    
    public void PlaySoundEffect(AudioClip sfx) {
    	sfxSource.PlayOneShot(sfx);
    }
    
    public void PlaySoundEffect(AudioClip sfx, float volume) {
    	sfxSource.PlayOneShot(sfx, volume);
    }
    
    public void PlayStinger(AudioClip sfx) {
    	stingSource.PlayOneShot(sfx);
    }

    public void PlayStinger(AudioClip sfx, float volume) {
    	stingSource.PlayOneShot(sfx, volume);
    }

    public void PlayAudioEffect(string name) {
        AudioEffect effect;
        if(effectLookup.TryGetValue(name, out effect)) {
            effect.Play();
        }
        else {
            Debug.LogWarning("Could not find AudioEffect with name: " + name);
        }
    }

    public void PlayDelayed(float delay, AudioEffect effect) {
        StartCoroutine(PlayDelayedRoutine(delay, effect));
    }

    /// <summary>
    /// Counts down by Time.deltaTime, which follows Time.timeScale, so the delay does not advance
    /// while the time scale is 0. A delay of 0 or less plays at once, inside the PlayDelayed call.
    /// </summary>
    IEnumerator PlayDelayedRoutine(float delay, AudioEffect effect) {
        while (delay > 0f) {
            delay -= Time.deltaTime;
            yield return null;
        }

        effect.Play();
    }

	public void ToggleMusic()
	{
		ToggleMusicMute(!isMute);
	}
	
	/// <summary>
	/// -80 dB silences and 0 dB restores full level, applied to both masterMusicVolume and
	/// masterVolume. The state is saved as 0 or 1 so that Start can restore it.
	/// </summary>
	public void ToggleMusicMute(bool mute)
	{
		isMute = mute;
		int prefValue = 0;
		if(isMute)
		{
			audioMixer.SetFloat("masterMusicVolume",-80.0f);
			audioMixer.SetFloat("masterVolume",-80.0f);
		}
		else
		{
		    prefValue = 1;
			audioMixer.SetFloat("masterMusicVolume",0.0f);
			audioMixer.SetFloat("masterVolume",0.0f);
		}
		PlayerPrefs.SetInt("music", prefValue);
        PlayerPrefs.Save();
	}

	public void SetSFXVolume(float dB) {
		// The value goes straight to the exposed mixer parameter, in decibels.
		audioMixer.SetFloat("masterSFXVolume", dB);
	}
	
	/// <summary>
	/// PlayAudioEffectWithVolume changes an effect's volume for good, so this puts these two
	/// effects back to 1.
	/// </summary>
	public void TutorialResetToNormalVolume() {
			AudioEffect audioEffect;
			if(effectLookup.TryGetValue("winBattleKeyRevealed", out audioEffect)) 
			{
    			audioEffect.volume = 1f;
			}
				
			if(effectLookup.TryGetValue("eventBattleWin", out audioEffect)) 
			{
    			audioEffect.volume = 1f;
			}
				
	}
    
    public void PlayAudioEffectWithVolume(string name, float vol) {
        AudioEffect effect;
        if(effectLookup.TryGetValue(name, out effect)) {
        	// The new volume stays on the shared AudioEffect and applies to every later play of
        	// it.
        	effect.volume = vol;
            effect.Play();
        }
        else {
            Debug.LogWarning("Could not find AudioEffect with name: " + name);
        }
    }
}
