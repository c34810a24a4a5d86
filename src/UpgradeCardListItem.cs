/*
 * Fills a card list entry's visuals from its card: art loaded from Resources, rarity stars, range
 * and faction icons taken from the GameManager singleton, and evolution dots. card must be set
 * before LoadImage, AdjustImageViewForAnchor or UpdateEvolutionMarkers runs, and UnloadImage
 * releases the loaded art.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCardListItem : MonoBehaviour {
    public Card card;
    public Image imageView;
    public GameObject[] resultRarityStars;
    public Image starBackgroundFill;
    public Image resultFactionIcon;
    public Image resultRangeIcon;
    public Image cardTopImage;
    public EvolutionDotManager evolutionDotManager;
    public GameObject evolutionNoteBox;

    public void ShowEvolutionNoteBox(bool show)
    {
        if (evolutionNoteBox == null)
        {
            return;
        }

        evolutionNoteBox.SetActive(show);
    }

    public void LoadImage()
    {
        // The art is looked up under CardImages by file name plus "_512"; a missing asset makes
        // Resources.Load return null.
        imageView.sprite = Resources.Load<Sprite>( "CardImages/" + card.fileName + "_512" );
        
        for( int i = 0; i < resultRarityStars.Length; i++ )
        {
            // Star i is shown only when i is below rarity, so rarity 3 shows the first three stars
            // and hides the rest.
            if( i < card.rarity )
            {
                resultRarityStars[i].SetActive(true);
            }
            else
            {
                resultRarityStars[i].SetActive(false);
            }
        }
        
        resultRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)card.range];
        // Height grows by 62 for each star above one: rarity 1 gives 160, and rarity 3 gives 160 +
        // 2 × 62 = 284.
        starBackgroundFill.rectTransform.sizeDelta = new Vector2(starBackgroundFill.rectTransform.sizeDelta.x, 160 + ((card.rarity-1) * 62));
        resultFactionIcon.sprite = SingletonPersistent<GameManager>.Instance.factionIconSprites[(int)card.faction];
        resultFactionIcon.SetNativeSize();
        resultRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)card.range];
        UpdateEvolutionMarkers();

        Vector3 position = resultFactionIcon.transform.localPosition;
        // This runs after SetNativeSize, so the icon shifts left by half of its native width.
        position.x = -resultFactionIcon.rectTransform.rect.width / 2;
        resultFactionIcon.transform.localPosition = position;
    }

    public void UnloadImage()
    {
        if( imageView.sprite )
        {
            Resources.UnloadAsset( imageView.sprite );
        }
    }

    public void AdjustImageViewForAnchor()
    {
        // Only a positive anchor repositions the image; zero keeps the prefab layout. Otherwise
        // the image is pinned at the horizontal center at height fraction imageAnchor, with local
        // y reset to 0.
        if( card.imageAnchor > 0 )
        {
            Vector2 min = new Vector2( 0.5f, card.imageAnchor );
            imageView.GetComponent< RectTransform >().anchorMin = min;
            imageView.GetComponent< RectTransform >().anchorMax = min;
            imageView.rectTransform.localPosition = new Vector3( imageView.rectTransform.localPosition.x, 0, imageView.rectTransform.localPosition.z );
        }
    }
    
    public void UpdateEvolutionMarkers()
    {
        if(evolutionDotManager != null)
        {
            evolutionDotManager.SetColors(card.faction, card.evolution);
        }
    }
}
