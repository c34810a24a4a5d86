/*
 * Fills one opponent row of a PVP or event list from a PVPOpponent. AssignPlayer sets the leader
 * portrait, summed formation attack and defense, name, level, rank, country flag and score. It
 * also tints the row for the local player and colors the creature-piece keys the opponent holds.
 * The click handlers pass the stored opponent and this entry to the creature-screen or
 * event-screen manager, and FlashButton fades an overlay as feedback. AssignPlayer must run first,
 * since it stores the opponent and builds both key lists.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using System.Collections.Generic;

public class PVPPlayerEntryItem : MonoBehaviour {
    public Image background;

    public Image bigCircleBackdropImage;
    public Image smallCircleBackdropImage;

    private bool isSelected;

    //new UI ugh
    public Image playerLeaderImage;
    public Image playerCountryFlag;
    public Text scoreText;
    //formation info status
    public Text totalAttackText, totalDefenseText;
    public Text playerLevel, playerRank;

    //opponent stats
    public Image opponentKeyRing1, opponentKeyRing2, opponentKeyRing3, opponentKeyRing4, opponentKeyRing5;
    public Image opponentKeyText1, opponentKeyText2, opponentKeyText3, opponentKeyText4, opponentKeyText5;
    /// <summary>
    /// Both lists are built in AssignPlayer in order 1 to 5, so a creature piece index of 0 maps to
    /// the first ring and the first text.
    /// </summary>
    private List<Image> opponentKeyImages; //these 5 to facilitate color changes depending on availabiliy
    private List<Image> opponentKeyTexts;

    private float selectedScaleSize = 1.05f;
    private Color selectedColor = new Color(0.792f, 0.753f, 0.624f);
    private Color unSelectedColor = new Color(0.424f, 0.408f, 0.357f);

    public Image colorOverlay;
    public PVPOpponent myOpponentStats;

    public Text myPlayerName;

    public void AssignPlayer(PVPOpponent opponent) {
        myOpponentStats = opponent;

        opponentKeyImages = new List<Image>() { opponentKeyRing1, opponentKeyRing2, opponentKeyRing3, opponentKeyRing4, opponentKeyRing5 };
        opponentKeyTexts = new List<Image>() { opponentKeyText1, opponentKeyText2, opponentKeyText3, opponentKeyText4, opponentKeyText5 };

        //leader stuff
        if (SingletonPersistent<GameManager>.Instance.cardSprites.ContainsKey(opponent.leaderCardID  ))
            playerLeaderImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites [opponent.leaderCardID];

        //compute formation stats
        int totalAttack = 0, totalDefense = 0;
        // Character cards use level and rarity scaling, and creatures use creature scaling. Stack
        // cards add their raw stats once per copy, so attack 20 with quantity 3 adds 60. Creature
        // parts and other types add nothing.
        foreach (Card c in opponent.formation) {
            if (c.cardType == CardType.Character) {
                totalAttack += SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(c.attack, c.attackMax, c.level, c.rarity);
                totalDefense += SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(c.defense, c.defenseMax, c.level, c.rarity);
            }
            else if (c.cardType == CardType.StackCard) {
                totalAttack += (c.attack * c.stackCardQuantity);
                totalDefense += (c.defense * c.stackCardQuantity);
            }
            else if (c.cardType == CardType.Creature) {
                totalAttack += SingletonPersistent<GameManager>.Instance.ComputeCreatureStatByLevel(c.attack, c.level);
                totalDefense += SingletonPersistent<GameManager>.Instance.ComputeCreatureStatByLevel(c.defense, c.level);
            }
        }
        totalAttackText.text = totalAttack.ToString();
        totalDefenseText.text = totalDefense.ToString();

        myPlayerName.text = opponent.username;

        //for global events this may be null
        if (playerLevel != null && playerRank != null) {
            playerLevel.text = "  lvl " + opponent.level.ToString() + "  ";
            // A rank of zero or below hides the rank text instead of showing "#0".
            if (opponent.rank > 0)
                playerRank.text = I2.Loc.ScriptLocalization.Get("mLeaderboardRank") + "#" + opponent.rank.ToString();
            else
                playerRank.enabled = false;
        }

        //country flag sizing for unknown countries in opponent record..hax
        if (opponent.countryCode != null) {
            // A null or unknown country code scales the flag to zero, so no flag shows.
            Dictionary<string, Country> countriesDict = SingletonPersistent<GameManager>.Instance.countries;
            if (countriesDict.ContainsKey(opponent.countryCode))
                playerCountryFlag.sprite = countriesDict[opponent.countryCode].flagImage;
            else
                playerCountryFlag.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        }
        else
            playerCountryFlag.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);

        if (scoreText != null)
            scoreText.text = " " + opponent.score.ToString();

        //ugh hack
        if (opponent.key == SingletonPersistent<GameManager>.Instance.playerStats.playerDBKey)
            background.color = new Color(47 / 255.0f, 38 / 255.0f, 48 / 255.0f, 0.8f);

        //Show the creature pieces available
        try {
            if (opponent.availableCreaturePieces.Count > 0)
                SetCreaturePiecesLegend(opponent.availableCreaturePieces);
        }
        catch {
        }
    }


    /// <summary>
    /// Tints the ring and text of each available piece green by its creaturePieceIDX. Null entries
    /// are skipped, and keys for pieces not listed keep their prefab color.
    /// </summary>
    private void SetCreaturePiecesLegend(List<CreaturePiece> availableCreaturePieces) {
        Color availableColor = new Color(195 / 255f, 250 / 255f, 124 / 255f);   //Green

        foreach (CreaturePiece cp in availableCreaturePieces) {
            if (cp != null) {

                if (myOpponentStats.username == "Sample Opponent!")
                {
                    System.Console.WriteLine();
                }

                opponentKeyImages[cp.creaturePieceIDX].GetComponent<Image>().color = availableColor;
                opponentKeyTexts[cp.creaturePieceIDX].GetComponent<Image>().color = availableColor;

            }
        }

    }
    public void AssignRandomCharacter() {
        // Random.Range with int arguments excludes the upper bound, so the index is drawn from 0
        // to 107.
        playerLeaderImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites [Random.Range( 0, 108)];
    }

    public void SetSelected(bool selected) {
        isSelected = selected;
    }

    public void OnPlayerCreatureBattleClicked() {
        // Records the opponent as last battled, then selects it together with this entry, then
        // starts the creature battle.
        Singleton<PVPCreatureScreenUIManager>.Instance.SetLastPlayerBattled(myOpponentStats);
        Singleton<PVPCreatureScreenUIManager>.Instance.PlayerSelected(myOpponentStats, this);
        Singleton<PVPCreatureScreenUIManager>.Instance.PVPCreatureBattleButtonPressed();
    }

    public void OnPlayerEventBattleClicked() {
        // Records the opponent before handing this entry and the opponent to the event screen's
        // battle handler.
        Singleton<EventScreenUIManager>.Instance.SetLastPlayerBattled(myOpponentStats);
        Singleton<EventScreenUIManager>.Instance.EventBattleButtonPressed(this, myOpponentStats);
    }

    public void FlashButton() {
        // Keeps the overlay's current RGB and starts it at half opacity.
        Color overlayColor = colorOverlay.color;
        overlayColor.a = 0.5f;
        StartCoroutine(FlashAnim(overlayColor, 0.333f));
    }

    private IEnumerator FlashAnim(Color color, float duration) {
        colorOverlay.gameObject.SetActive(true);
        colorOverlay.color = color;
        float startAlpha = color.a;
        // Alpha falls linearly from the start value to 0 over duration seconds, one step per
        // frame. With 0.5 over 0.333 s, at t of about 0.167 the alpha is about 0.25. Afterwards
        // the overlay is deactivated, which hides it even if the last frame's alpha was above 0.
        for (float t = 0; t < duration; t += Time.deltaTime) {
            color.a = Mathf.Lerp(startAlpha, 0, t / duration);
            colorOverlay.color = color;
            yield return null;
        }
        colorOverlay.gameObject.SetActive(false);
    }

}
