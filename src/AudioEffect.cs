/*
 * A sound cue set up in the Inspector: Play picks one of its clips, either at random or in turn,
 * and passes it with its volume to the AudioManager singleton's SFX or stinger one-shot method.
 * AudioEffectAttribute is an empty marker attribute.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioEffect {
	public PlayType playType;
	public SourceType sourceType = SourceType.Sfx;
	public AudioClip[] clips;
	[Range(0f, 1f)]
	public float volume = 1f;

	private int index = 0;

	public enum PlayType {
		Random,
		Sequence,
	}

	public enum SourceType {
		Sfx,
		Stinger,
	}

	public void Play() {
		if (clips == null || clips.Length == 0) {
            Debug.LogWarning("AudioEffect not assigned in AudioManager.");
			return;
		}

		AudioClip audioClip = null;

		// A single clip skips both modes, so the sequence cursor never moves.
		if (clips.Length == 1) {
			audioClip = clips[0];
		}
		else if (playType == PlayType.Sequence) {
			audioClip = clips[index];
			// Wraps around: with 3 clips the cursor runs 0, 1, 2, 0.
			index = (index + 1) % clips.Length;
		}
		else {
			audioClip = clips[UnityEngine.Random.Range(0, clips.Length)];
		}
		
		if (audioClip != null) {
			switch(sourceType) {
			case SourceType.Sfx:
				SingletonPersistent<AudioManager>.Instance.PlaySoundEffect(audioClip, volume);
				break;
			case SourceType.Stinger:
				SingletonPersistent<AudioManager>.Instance.PlayStinger(audioClip, volume);
				break;
			default:
				break;
			}
		}
	}
}

public class AudioEffectAttribute : PropertyAttribute {

}
