/*
 * Every 0.8 seconds swaps the image to a random star sprite and flashes it: a near-instant fade to
 * transparent, a fade up to 0.9 alpha over 0.3 s, then back to 0 over 0.3 s. Start adds a random
 * head start of up to 0.2 s, so the first flash comes after 0.6 to 0.8 s and several stars fall
 * out of step.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class StarGlitterer : MonoBehaviour {
	public Image starShard;

	float startDelay = 0.2f;
	float delayPerFrame = 0.8f;
	float currSecs = 0;

	public Sprite[] myStarSprites;
	int previousIndex = -1;
	float fadeTime = 0.3f;
	
	void Start () {
		currSecs += UnityEngine.Random.Range(0f, startDelay);	
	}
	
	void Update () {
		currSecs += Time.deltaTime;
		
		if (currSecs >= delayPerFrame ) {
			int newIndex = -1;
			// Rerolls until the sprite differs from the last one; a single sprite is kept as it is.
			do {
				newIndex = UnityEngine.Random.Range(0, myStarSprites.Length);
			} while (newIndex == previousIndex && myStarSprites.Length > 1);
			
			starShard.sprite = myStarSprites[newIndex];
			previousIndex = newIndex;

			// Resetting to 0 rather than subtracting drops any overshoot past 0.8 s.
			currSecs = 0;
			
			StartCoroutine(FadeGlow());	
		}
	}
	
	IEnumerator FadeGlow() {
		starShard.CrossFadeAlpha(0.0f, 0.001f, false);
		yield return new WaitForSeconds(0.001f);
		starShard.CrossFadeAlpha(0.9f, fadeTime, false);
		yield return new WaitForSeconds(fadeTime);
		starShard.CrossFadeAlpha(0.0f, fadeTime, false);
		yield return new WaitForSeconds(fadeTime);

		yield return null;
	}
}
