/*
 * Pulses a UI Image from a stored base color toward targetColor along an AnimationCurve, then
 * waits respawnDelay seconds and repeats while isLooping is set. StartGlow launches CoTween,
 * CoTween hands off to ProcessDelay, and ProcessDelay starts CoTween again. The isTweening flag is
 * shared by all three, so StopGlow ends the cycle at the next handoff. The color methods set the
 * base color before glowing, and OnDisable puts the image back to that color.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TutorialArrowFader : MonoBehaviour
{
    public Image myImage;
    public Color targetColor = Color.white;
    public float respawnDelay = 1f;
    public bool isLooping = true;

    private float reappearCounter = 0;
    private Color originalColor;
    private Color lerpedColor;
    public AnimationCurve curve;
    bool isTweening = false;
    /// <summary>
    /// Coroutines cannot start on an inactive object, so this only logs a warning and returns in
    /// that case. A glow already running goes on, so a second loop never starts beside it.
    /// </summary>
    public void StartGlow()
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning("WARNING! You cannot use Coroutine for inactive objects. Please make sure object is SetActive before starting glow");
            return;
        }
        if (isTweening)
        {
            return;
        }

        isTweening = true;
        StartCoroutine(CoTween());
    }

    IEnumerator CoTween()
    {
        // Animate the alpha
        var sprite = GetComponent<Image>();
        sprite.color = originalColor;
        // The loop runs until the time of the curve's last key, so the curve sets how long one
        // pulse lasts; for example, a last key at 0.5 gives about half a second of frames.
        for (var t = 0.0f; t < curve.keys[curve.keys.Length-1].time; t += Time.deltaTime)
        {
            var value = curve.Evaluate(t);
            // A curve value of 0 shows the base color and 1 shows targetColor; Color.Lerp clamps
            // values outside that range.
            sprite.color = Color.Lerp(originalColor, targetColor, value);
            yield return null;
        }

        // The active check matters because StartCoroutine fails on an inactive object, and
        // isTweening is false here when StopGlow ran mid-pulse.
        if (isLooping && gameObject.activeInHierarchy && isTweening)
        {
            StartCoroutine(ProcessDelay());
        }
        else
        {
            StopGlow();
        }
    }

    IEnumerator ProcessDelay()
    {
        for (float respawnT = 0.0f; respawnT < respawnDelay; respawnT += Time.deltaTime)
        {
            yield return null;
        }
        // A StopGlow during the delay ends the loop here.
        if (isTweening)
        {
            StartCoroutine(CoTween());
        }
    }

    public void StopGlow()
    {
        isTweening = false;
    }

    public void ChangeToXPColor()
    {
        Color col = new Color(0.99215686f, 1f, 0.8509804f);
        myImage.color = col;
        originalColor = myImage.color;
        StartGlow();
    }

    public void ChangeToFactionColor()
    {
        Color col = SingletonPersistent<GameManager>.Instance.factionColors[(int)SingletonPersistent<GameManager>.Instance.playerStats.playerFaction];
        myImage.color = col;
        originalColor = myImage.color;
        StartGlow();
    }

    /// <summary>
    /// Sets only the red base color; unlike the other color methods it does not start a glow.
    /// </summary>
    public void ChangeToHealthColor()
    {
        Color col = new Color(1, 0, 0);
        myImage.color = col;
        originalColor = myImage.color;

    }

    public void ChangeToEnhanceScrollColor()
    {
        Color col = new Color(0.74509805f, 0.15294118f, 0.38431373f);
        myImage.color = col;
        originalColor = myImage.color;
        StartGlow();
    }

    void OnDisable()
    {
        // Clearing isTweening lets a later StartGlow begin a fresh loop, and restoring the color
        // keeps the image from being left mid-pulse.
        StopGlow();
        var sprite = GetComponent<Image>();
        sprite.color = originalColor;
    }

	void Start () {
	
	}
}
