/*
 * Holds the UI parts of one event reward row: tier, progress, points, rewards and name. Other
 * managers, such as EventResultsScreenUIManager and EventScreenUIManager, fill them in; the row's
 * own method only recolors the progress bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventRewardListItem : MonoBehaviour
{

    public Image ticketImage;
    public Image pointsIcon;
    public Image progressBar;
    public Text tierText;
    public Text percentText;
    public Text pointsTillNextTierText;
    public Shadow pointsTillNextTierShadow;
    public Text reward1Text;
    public Shadow reward1TextShadow;
    public Text reward2Text;
    public Shadow reward2TextShadow;
    public Image reward1Image;
    public Image currentTierImage;
    public Text nameText;

    public int pointsSinceLastTier;
    public Sprite[] ticketSprites;
    public bool isCurrentTier;

    public void setProgressBarColor(Color newColor)
    {
        // progressBar is already an Image, so GetComponent returns an Image on the same object.
        progressBar.GetComponent<Image>().color = newColor;
    }
}
