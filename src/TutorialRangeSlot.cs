/*
 * Switches a range slot's background and icon between fixed emphasized, inactive and fully
 * transparent colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialRangeSlot : MonoBehaviour {
    public Image backgroundColor;
    public Image rangeIcon;

    /// <summary>
    /// Every preset is half transparent except the active dot at 0.8 alpha, so emphasis shows as a
    /// lighter background and a brighter icon.
    /// </summary>
    private Color emphasisColor = new Color(.8f, .8f, .8f, .5f);
    private Color inactiveColor = new Color(0, 0, 0, .5f);
    private Color inactiveDotColor = new Color(1, 1, 1, .5f);
    private Color activeDotColor = new Color(1, 1, 1, .8f);

    public void SetEmphasis(bool emphasize)
    {
        if (emphasize)
        {
            backgroundColor.color = emphasisColor;
            rangeIcon.color = activeDotColor;
        }
        else
        {
            backgroundColor.color = inactiveColor;
            rangeIcon.color = inactiveDotColor;
        }
    }

    public void SetHidden()
    {
        rangeIcon.color = Color.clear;
        backgroundColor.color = Color.clear;
    }
}
