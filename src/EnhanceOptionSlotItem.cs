/*
 * Displays one enhance option as a level and a coin cost, with blank, too-expensive and red-flash
 * states. FlashRed tints the coin red and starts FadeBackToWhite, which blends the coin and both
 * texts from red back toward white each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnhanceOptionSlotItem : MonoBehaviour
{
    public RectTransform myRectTransform;
    public Image coinImage;
    public Text levelText;
    public Text costText;

    public int myLevel;
    public int myCost;
    bool isBlank;

    Color slotColor = Color.white;

    // Use this for initialization
    void Start()
    {
        isBlank = false;
    }

    public void SetTextValues(int level, int cost)
    {
        myLevel = level;
        myCost = cost;
        levelText.text = myLevel.ToString();
        costText.text = myCost.ToString();
    }

    public void SetAsBlank()
    {
        isBlank = true;
        levelText.text = string.Empty;
        costText.text = string.Empty;
        // A blank slot hides its coin icon as well as clearing both texts.
        coinImage.gameObject.SetActive(false);
    }

    public void SetAsTooExpensive()
    {
        coinImage.color = StyleSheet.Instance.DisabledDarkGreyColor();
    }

    public void FlashRed()
    {
        slotColor = Color.red;
        coinImage.color = slotColor;
        StartCoroutine(FadeBackToWhite());
    }

    IEnumerator FadeBackToWhite()
    {
        float timer = 0;
        // Lerp's t starts at 0 and grows by each frame's deltaTime, so the first pass only copies
        // red to the texts. Lerp clamps t at 1, so after about one second the color is exactly
        // white and the loop ends.
        while (slotColor != Color.white)
        {
            slotColor = Color.Lerp(slotColor, Color.white, timer);
            coinImage.color = slotColor;
            levelText.color = slotColor;
            costText.color = slotColor;

            yield return null;
            timer += Time.deltaTime;
        }
        yield return null;
    }

}
