/*
 * Shows a card in an upgrade slot with rarity stars, a faction-colored border, level text and
 * evolution dots, and hides its graphics and button while it is off screen. Awake caches every
 * child graphic and the button. CheckOutOfBounds toggles them through isHidden, and ForceReveal
 * turns them back on whatever the position.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCardSlotItem : MonoBehaviour
{
    [HideInInspector]
    public Card myCard;
    public Image myCardImage;
	public Image myBorder;
	public RectTransform myRectTransform;
	public Button myButton;
	public RarityStarsManager rarityStars;
    public Text levelText;
    public MaskableGraphic[] uiGraphics;
    public bool isHidden;
    public Image myBorderInsetFill;
    public Text myActiveValueText;//displays hp number
    public EvolutionDotManager evolutionDotManager;

    void Awake()
    {
        // This includes the object's own graphics; graphics added after Awake are not toggled by
        // CheckOutOfBounds or ForceReveal.
        uiGraphics = GetComponentsInChildren<MaskableGraphic>();
        isHidden = false;
        myButton = GetComponent<Button>();
    }

    public virtual void AssignCard( Card c )
    {
        // myCard keeps its previous card, and nothing is redrawn.
        if(c.cardType == CardType.None)
        {
            //empty formationSlot clicked, return..
            return;
        }
        myCard = c;
		rarityStars.DisplayRarityStars(myCard.rarity);
        SetBorderColor();
        SetDisplayValue(myCard.level.ToString());
        UpdateEvolutionMarkers();
    }

    public void SetBorderColor()
    {
        if (myBorderInsetFill != null)
        {
            myBorderInsetFill.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)myCard.faction];
        }
        myBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)myCard.faction];
    }

    public void SetDisplayValue( string s )
    {
        if (myActiveValueText != null)
        {
            myActiveValueText.text = s;
        }

        if( myBorderInsetFill != null )
        {
            // The inset is always set to 110 wide, whatever s holds, and keeps its current height.
            myBorderInsetFill.rectTransform.sizeDelta = new Vector2 (110, myBorderInsetFill.rectTransform.sizeDelta.y );
        }

    }

	private bool IsOutsideScreen()
	{
		// World x is compared with screen pixels. With a width of 100 and a 1080-wide screen, the
		// slot counts as outside when x < -155 or x > 1180.
		return ((transform.position.x < -myRectTransform.rect.width*1.55f) || ((transform.position.x - myRectTransform.rect.width) > Screen.width));
	}

	public void CheckOutOfBounds()
	{
        // isHidden makes each branch act only on a change, so repeated calls do not re-toggle
        // every graphic each time.
        if (IsOutsideScreen() && !isHidden)
        {
			ShowRarity( false );
            foreach( MaskableGraphic graphic in uiGraphics )
            {
                graphic.enabled = false;
            }
            isHidden = true;
            if (myButton != null)
            {
                myButton.enabled = false;
            }
        }
        else if (!IsOutsideScreen() && isHidden)
        {
			ShowRarity( true );
            foreach( MaskableGraphic graphic in uiGraphics )
            {
                graphic.enabled = true;
            }
            isHidden = false;
            if( myButton != null )
            {
                myButton.enabled = true;
            }
        }
	}

    /// <summary>
    /// The next CheckOutOfBounds call hides the slot again if it is still off screen.
    /// </summary>
    public void ForceReveal()
    {
        ShowRarity( true );
        foreach( MaskableGraphic graphic in uiGraphics )
        {
            graphic.enabled = true;
        }
        isHidden = false;
        if( myButton != null )
        {
            myButton.enabled = true;
        }
    }

	public void ShowRarity( bool show )
	{
		rarityStars.gameObject.SetActive( show );
	}
    
    public void UpdateEvolutionMarkers()
    {
        if(evolutionDotManager != null)
        {
            // myCard must already be set by AssignCard.
            evolutionDotManager.SetColors(myCard.faction, myCard.evolution);
        }
    }
}
