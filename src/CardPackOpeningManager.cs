/*
 * Plays the 3D pack-opening sequence for cards returned by the server, then hands the cards to the
 * results screen one at a time. CardPackResultReceived starts OpenCardPackAnimation. That
 * coroutine picks the pack prefab, lays out the card sprites, zooms the camera, plays the pack's
 * "Open" animation, flies out up to five sprites, then flips and enlarges the front card before
 * DelayedShowCardResult shows the first card. cardsReceived and indexShown are shared with
 * ShowNextCardWon. Each later call to ShowNextCardWon advances indexShown, and when only a free
 * pack's cards remain it reopens the pack-opening UI state with them. lastCardPackOpened must be
 * set before the result arrives, or the sequence does nothing after hiding the loading screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardPackOpeningManager : Singleton<CardPackOpeningManager>
{

    public GameObject cardPackResultPanel;
    public GameObject cardPackOpeningHolder;
    public Transform[] cardPackOpeningPrefabs;
    public Transform[] cardPackOpeningPositions;
    public Renderer cardImage;
    public Transform cardCamera;
    public float cameraStartY;
    public float cameraZoomTime;
    public float lightFadeTime;
    public float pauseTimeBeforeReveal;

    public Transform cardsParent;
    public List<Transform> cardSprites;
    public float cardFlyTime;
    public float cardFlyDelayTime;

    public Material cardFrontMat;

    public float cardRotateTime;
    public float cardPopUpwardFromCardPackDelayTime;
    public float cardFactionMaskFadeOutTime;
    
    public float cardPopToFullScreenTime;

    public Texture miseryMask;
    public Texture mischiefMask;
    public Texture mayhemMask;

    public MeshRenderer frontCardFactionMask;

    [HideInInspector]
    public CardPack lastCardPackOpened;
    /// <summary>
    /// Count of trailing entries in cardsReceived that come from the bonus free pack; 0 when the
    /// opened pack has none.
    /// </summary>
    int lastCardPackOpenedFreeCards;

    /// <summary>
    /// Set from the free pack's weights in OpenCardPackAnimation to 2, 3 or 4, or to -1 when there
    /// is no free pack.
    /// </summary>
    int lastCardPackOpenedFreePackType = -1;

    /// <summary>
    /// True while the free pack's cards are on screen; ShowNextCardWon uses it to pick where to go
    /// after the last card.
    /// </summary>
    bool showingFreebies = false;

    Card[] cardsReceived;
    int indexShown;

    /// <summary>
    /// Camera zoom endpoints, computed once in Awake.
    /// </summary>
    Vector3 cameraStartPos;
    Vector3 cameraEndPos;
    float lightIntensity;
    Vector3 firstCardPos;
    Vector3 cameraCardViewPos;
    /// <summary>
    /// Rest rotation of the front card sprite, and that rotation turned 180 degrees about Y to show
    /// its face.
    /// </summary>
    Quaternion cardStartRot, cardEndRot;

    void Awake()
    {
        if (cardPackResultPanel == null)
        {
            // Falls back to the results screen's panel when none is assigned in the inspector.
            cardPackResultPanel = Singleton<UpgradeResultsScreenUIManager>.Instance.resultsPanel;
            if (cardPackResultPanel == null)
            {
                Debug.LogError("Unable to find FullSizeCardPanel for CardPackOpeningManager");
            }
        }

        // The camera's scene position is the zoom target. The start differs only in y, so the zoom
        // is a vertical move.
        cameraEndPos = cardCamera.localPosition;
        cameraStartPos = cameraEndPos;
        cameraStartPos.y = cameraStartY;
        // Anchor for the stacked layout built in SetupCardSprites.
        firstCardPos = cardSprites[0].localPosition;

        cardStartRot = cardSprites[0].localRotation;
        cardEndRot = cardStartRot * Quaternion.Euler(0, 180f, 0);

        cardPackOpeningHolder.SetActive(false);
    }

    public void CardPacksBackButtonPressed()
	{
		Singleton<UIManager>.Instance.ReturnToPreviousUIState();
	}

	public void CardPackResultReceived(bool success,Card[] cardsReceivedFromServer)
	{


        // When the game manager asks for it, recording starts before the animation so the whole
        // opening is captured.
        if (SingletonPersistent<GameManager>.Instance.isRecording4or5StarCardOpening)
        {
            SingletonPersistent<EveryPlayManager>.Instance.StartPackOpeningRecording();
        }
        StartCoroutine(OpenCardPackAnimation(success, cardsReceivedFromServer));
    }

    /// <summary>
    /// Runs the full opening sequence. Each yielded StartCoroutine waits for that step to finish
    /// before the next one begins.
    /// </summary>
    IEnumerator OpenCardPackAnimation(bool success, Card[] cardsReceivedFromServer)
    {
        // The loading screen is dismissed before the success check, so it also closes when the
        // request failed.
        LoadingScreenUIManager.Instance.Loading(false);

        // Update the card pack resulting animation here
        if (success == true)
        {
            if (cardsReceivedFromServer == null || cardsReceivedFromServer.Length == 0)
            {
                Debug.LogError("CardsReceivedFromServer is null or empty");
                yield break;
            }

            cardsReceived = cardsReceivedFromServer;

            if (lastCardPackOpened != null)
            {
                if (SingletonPersistent<GameManager>.Instance.IsTutorialScene)
                {
                    lastCardPackOpened.freePackId = -1;
                }

                cardPackOpeningHolder.SetActive(true);

                // This index selects both the prefab and its parent position. When cardPackType is
                // None the ticket value is used, and a negative ticket falls back to 2; for
                // example, ticket -1 gives index 2.
                int cardPackType = (int)lastCardPackOpened.ticket;
                if (lastCardPackOpened.cardPackType == CardPackType.None)
                {
                    if (cardPackType < 0)
                    {
                        cardPackType = 2;
                    }
                }
                else
                {
                    cardPackType = (int)lastCardPackOpened.cardPackType;
                }


                // A freePackId of -1 means the pack grants no bonus pack.
                if (lastCardPackOpened.freePackId != -1)
                {
                    CardPack freePack = SingletonPersistent<GameManager>.Instance.availableCardPacks[lastCardPackOpened.freePackId];
                    lastCardPackOpenedFreeCards = freePack.quantity;

                    // The type comes from which leading weights are zero. Weights 0,0,0,0 give 4,
                    // weights 0,0,0,5 give 3, and any nonzero weight among the first three gives
                    // 2.
                    if (freePack.weight1 == 0 && freePack.weight2 == 0 && freePack.weight3 == 0 && freePack.weight4 == 0)
                    {
                        lastCardPackOpenedFreePackType = 4;
                    }
                    else if (freePack.weight1 == 0 && freePack.weight2 == 0 && freePack.weight3 == 0)
                    {
                        lastCardPackOpenedFreePackType = 3;
                    }
                    else
                    {
                        lastCardPackOpenedFreePackType = 2;
                    }
                }
                else
                {
                    lastCardPackOpenedFreeCards = 0;
                    lastCardPackOpenedFreePackType = -1;
                }


                cardCamera.localPosition = cameraStartPos;
                Transform cardPackOpenInst = Instantiate(cardPackOpeningPrefabs[cardPackType]);
                cardPackOpenInst.parent = cardPackOpeningPositions[cardPackType];
                cardPackOpenInst.localPosition = Vector3.zero;
                Animator cardAnim = cardPackOpenInst.GetComponent<Animator>();

                // Undoes the 180-degree flip left on the front sprite by the previous opening.
                cardSprites[0].localRotation = cardStartRot;

                SetupCardSprites(cardsReceivedFromServer);

                yield return new WaitForSeconds(pauseTimeBeforeReveal);

                // Only the first received card gets a front texture, loaded from Resources as
                // "CardImages/<fileName>_512".
                cardFrontMat.mainTexture = (Texture)Resources.Load("CardImages/" + cardsReceived[0].fileName + "_512");

                // For any faction other than these three, the mask keeps its previous texture.
                FactionType cardFaction = cardsReceived[0].faction;
                if (cardFaction == FactionType.Misery)
                {
                    frontCardFactionMask.material.SetTexture("_MainTex", miseryMask);
                }
                else if (cardFaction == FactionType.Mischief)
                {
                    frontCardFactionMask.material.SetTexture("_MainTex", mischiefMask);
                }
                else if (cardFaction == FactionType.Mayhem)
                {
                    frontCardFactionMask.material.SetTexture("_MainTex", mayhemMask);
                }


                yield return StartCoroutine(Auto.MoveTo(cardCamera, cameraEndPos, cameraZoomTime, Ease.CubeOut));

                // The Animator is enabled only after the zoom completes, so the pack stays closed
                // during the camera move.
                cardAnim.enabled = true;

                cardAnim.Play("Open");

                SingletonPersistent<AudioManager>.Instance.cardPackOpening.Play();

                yield return new WaitForSeconds(cardPopUpwardFromCardPackDelayTime);

                yield return StartCoroutine(AnimateCardSprites(cardsReceivedFromServer));

                // The card lifts by 0.1 while it flips. The lift is started without waiting and
                // takes half the rotation time.
                Vector3 pos = cardSprites[0].localPosition;
                pos.y += 0.1f;

                StartCoroutine(Auto.MoveTo(cardSprites[0], pos, cardRotateTime * 0.5f, Ease.CubeOut));

                yield return StartCoroutine(Auto.RotateTo(cardSprites[0], cardEndRot, cardRotateTime, Ease.CubeInOut));

                yield return StartCoroutine(FadeAwayFactionMask(cardFactionMaskFadeOutTime, frontCardFactionMask.material));

                // Fixed local target that brings the card up to fill the view.
                pos.y = 0.42f;
                pos.z = -0.051f;
                yield return StartCoroutine(Auto.MoveTo(cardSprites[0], pos, cardPopToFullScreenTime, Ease.CubeIn));

                Destroy(cardPackOpenInst.gameObject);
                // Resets the cutoff to 0 so the mask is opaque again at the next opening.
                frontCardFactionMask.material.SetFloat("_Cutoff", 0f);
                DelayedShowCardResult();
            }
        }

    }

    /// <summary>
    /// Ensures there is one sprite per card by cloning sprite 0 into cardsParent, and offsets each
    /// by -0.03 in x and -0.01 in y. For example, the third card sits at firstCardPos plus (-0.06,
    /// -0.01×2). Every sprite is then hidden until AnimateCardSprites shows them.
    /// </summary>
    void SetupCardSprites(Card[] cards)
    {
        Transform go;
        Vector3 pos = firstCardPos;

        for (int i = 0; i < cards.Length; ++i)
        {
            if (i >= cardSprites.Count)
            {
                go = Instantiate(cardSprites[0]);
                go.parent = cardsParent;
                cardSprites.Add(go);
            }
            else
            {
                go = cardSprites[i];
            }

            go.localPosition = pos;
            pos.x -= 0.03f;
            pos.y -= 0.01f;
        }

        for (int i = 0; i < cardSprites.Count; ++i)
        {
            cardSprites[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows at most five sprites. Each flies from the pack image's position to its laid-out spot,
    /// with starts spaced cardFlyDelayTime apart. The final wait of cardFlyTime lets the last
    /// sprite land.
    /// </summary>
    IEnumerator AnimateCardSprites(Card[] cards)
    {
        WaitForSeconds wait = new WaitForSeconds (cardFlyDelayTime);
        Vector3 startPos = cardImage.transform.localPosition;
        Vector3 midPos = cardSprites[0].localPosition;

        int cardsToSpawnCount = Mathf.Min(cards.Length, 5);
        for (int i = 0; i < cardsToSpawnCount; ++i)
        {
            cardSprites[i].gameObject.SetActive(true);
            StartCoroutine(Auto.MoveFrom(cardSprites[i], startPos, cardFlyTime, Ease.CubeOut));
            yield return wait;
        }

        yield return new WaitForSeconds(cardFlyTime);
    }

    /// <summary>
    /// Ramps the material's _Cutoff from 0 toward 1 over duration. For example, with duration 0.5,
    /// a t of 0.25 sets 0.5. The loop exits before writing exactly 1.
    /// </summary>
    IEnumerator FadeAwayFactionMask(float duration, Material m)
    {
        float t = 0;

        while (t < duration)
        {
            m.SetFloat("_Cutoff", t / duration);
            yield return null;
            t += Time.deltaTime;
        }
    }

	/// <summary>
	/// Hides the 3D scene and starts the per-card results from the first card.
	/// </summary>
	void DelayedShowCardResult()
	{
	    SingletonPersistent<AudioManager>.Instance.cardPackCardReveal.Play();
        cardPackOpeningHolder.SetActive(false);

        indexShown = 0;

        ShowCardReceived(cardsReceived[indexShown]);
    }

    /// <summary>
    /// Swaps lastCardPackOpened to the free pack and re-enters the CardPackOpen UI state, passing
    /// the free cards along.
    /// </summary>
    void DrawFreebieCardPack(CardPack cp, Card[] freeCards)
    {
        showingFreebies = true;

        lastCardPackOpened = cp;
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.CardPackOpen, false, false, freeCards);
    }

    /// <summary>
    /// Called to advance past the shown card. Example: with 6 cards, 2 of them free, indices 1 to 3
    /// are shown singly. At index 4, 6 - 2 &lt;= 4 holds, so cards 4 and 5 are copied into
    /// freeCards and passed to the free pack. When the index passes the end, the branch depends on
    /// the scene and on showingFreebies.
    /// </summary>
    public void ShowNextCardWon()
    {
        indexShown++;

        if (cardsReceived.Length <= indexShown)
        {
            // In the main gameplay scene, paid cards return to the previous UI state, while
            // freebies return to the card pack store. Any other scene broadcasts ReturnToHome.
            if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene == true && showingFreebies == false)
            {
                Singleton<UIManager>.Instance.ReturnToPreviousUIState();
            }
            else if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene == true && showingFreebies == true)
            {
                showingFreebies = false;
                Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCardPacks, true);
            }
            else
            {
                PlayMakerFSM.BroadcastEvent("ReturnToHome");
            }
        }
        else
        {
            if (cardsReceived.Length - lastCardPackOpenedFreeCards <= indexShown)
            {
                Card[] freeCards = new Card[lastCardPackOpenedFreeCards];
                for (int i = 0; i < freeCards.Length; i++)
                {
                    freeCards[i] = cardsReceived[indexShown + i];
                }

                DrawFreebieCardPack(SingletonPersistent<GameManager>.Instance.availableCardPacks[lastCardPackOpened.freePackId], freeCards);
            }
            else
            {
                ShowCardReceived(cardsReceived[indexShown]);
            }
        }
    }

    public void ShowCardReceived(Card c)
    {
        Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(true, c, ResultScreenViewMode.CardPacks);
    }
}
