/*
 * Shows one daily reward entry: a card image sized to its sprite, an optional tint and an amount
 * label that shows either digits or a localized word.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DailyRewardItem : MonoBehaviour {

	// Public members
	public Image            myCardImage;
    public Text             amountText;

    void Start () {
	
	}

	void Update () {
	
	}

	public void ChangeImage (Sprite s)
	{
		myCardImage.sprite = s;
		// SetNativeSize resizes the image to the new sprite's pixel size.
		myCardImage.SetNativeSize();
	}

	public void ChangeColor (Color c)
	{
		myCardImage.color = c;
	}

    public void ChangeAmountText (int amount, bool isNumber = true)
    {
        if (isNumber)
        {
            // With isNumber true, every amount is shown as digits.
            amountText.text = amount.ToString();
        }
        else
        {
            // Amounts from 1 to 10 use localized word keys, uppercased in the current culture;
            // anything else, including 0 and negative values, falls back to digits. For example, 3
            // shows the uppercased text for mThree and 12 shows 12.
            switch (amount)
            {
                case 1:
                    amountText.text = ScriptLocalization.Get("mOne").ToUpper();
                    break;
                case 2:
                    amountText.text = ScriptLocalization.Get("mTwo").ToUpper();
                    break;
                case 3:
                    amountText.text = ScriptLocalization.Get("mThree").ToUpper();
                    break;
                case 4:
                    amountText.text = ScriptLocalization.Get("mFour").ToUpper();
                    break;
                case 5:
                    amountText.text = ScriptLocalization.Get("mFive").ToUpper();
                    break;
                case 6:
                    amountText.text = ScriptLocalization.Get("mSix").ToUpper();
                    break;
                case 7:
                    amountText.text = ScriptLocalization.Get("mSeven").ToUpper();
                    break;
                case 8:
                    amountText.text = ScriptLocalization.Get("mEight").ToUpper();
                    break;
                case 9:
                    amountText.text = ScriptLocalization.Get("mNine").ToUpper();
                    break;
                case 10:
                    amountText.text = ScriptLocalization.Get("mTen").ToUpper();
                    break;
                default:
                    amountText.text = amount.ToString();
                    break;
            }
        }
    }
}
