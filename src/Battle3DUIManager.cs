using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The battle field: lays out a BattleFormationCardItem per occupied slot of both formations,
/// registers them in BattleManager's grids, and animates the cards appearing and the creature
/// background of PVP creature battles.
/// </summary>
public class Battle3DUIManager : Singleton<Battle3DUIManager>
{
	public GameObject battle3DRoot;			// parent of the battle cards, shown with the battle UI
	public Transform creatureBackground;	// the rival creature behind the opponent cards (PVP creature battles)
	public Image creatureBackgroundImage;

	public Vector2 slotSpacing = new Vector2(1.2f, 1.6f);
	public float frontRowDistance = 1.0f;	// distance of row 0 from the middle line

	public Vector3 bgCreatureStartPosition = new Vector3(0f, 9f, 2f);
	public Vector3 bgCreatureEndPosition = new Vector3(0f, 4f, 2f);
	public Vector3 bgCreatureWinPosition = new Vector3(0f, 0f, 2f);
	public float bgCreatureMoveTime = 1.0f;

	public float cardAppearInterval = 0.05f;
	public float tutorialCardAppearInterval = 0.3f;
	public float cardAppearTime = 0.25f;
	public float cardFadeOutTime = 0.5f;

	public bool CardsAppearing { get; private set; }

	private List<BattleFormationCardItem> battleCards = new List<BattleFormationCardItem>();
	private int initialOpponentCount;
	private Coroutine appearRoutine;

	public void PrepareBattle()
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		BattleManager bm = Singleton<BattleManager>.Instance;

		// cards of the last battle are removed, so FindObjectsOfType only sees this battle's cards
		for (int i = 0; i < battleCards.Count; i++)
		{
			if (battleCards[i] != null)
			{
				Destroy(battleCards[i].gameObject);
			}
		}
		battleCards.Clear();
		initialOpponentCount = 0;

		for (int side = 0; side < 2; side++)
		{
			BattleFormationCardItem[,] grid = side == 0 ? bm.playerBattleGrid : bm.opponentBattleGrid;
			Dictionary<GridPosition, Card> formation = side == 0 ? gm.playerFormation : gm.opponentFormation;

			for (int row = 0; row < gm.formationRows; row++)
			{
				for (int col = 0; col < gm.formationColumns; col++)
				{
					// player rows go down from the middle line, opponent rows go up; row 0 is the front
					float y = (frontRowDistance + row * slotSpacing.y) * (side == 0 ? -1f : 1f);
					Vector2 slotPosition = new Vector2((col - (gm.formationColumns - 1) * 0.5f) * slotSpacing.x, y);
					bm.gridSlotPositionCoordinates[side, row, col] = slotPosition;
					grid[row, col] = null;

					Card card;
					if (formation == null || !formation.TryGetValue(new GridPosition(row, col), out card) || card == null || card.cardType == CardType.None)
					{
						continue;
					}

					GameObject cardObject = new GameObject("BattleCard " + (side == 0 ? "player " : "opponent ") + row + "," + col);
					cardObject.transform.SetParent(battle3DRoot.transform);
					cardObject.transform.localPosition = new Vector3(slotPosition.x, slotPosition.y, 0f);

					BattleFormationCardItem item = cardObject.AddComponent<BattleFormationCardItem>();
					item.InitCard(card, side == 0, row, col, GetStackQuantity(side, row, col, card));
					grid[row, col] = item;
					battleCards.Add(item);

					if (side == 1 && card.cardType != CardType.CreaturePart)
					{
						initialOpponentCount++;
					}
				}
			}
		}

		// the rival creature only shows in creature battles, and starts far behind the cards
		creatureBackground.localPosition = bgCreatureStartPosition;
		creatureBackground.gameObject.SetActive(bm.currentBattleType == BattleType.PVPCreatureBattle);

		StartAppearing(cardAppearInterval);
	}

	// the player's stack card quantity is the formation's, the deck card holds the owned quantity
	int GetStackQuantity(int side, int row, int col, Card card)
	{
		if (card.cardType != CardType.StackCard)
		{
			return 1;
		}

		GameManager gm = SingletonPersistent<GameManager>.Instance;
		int index = row * gm.formationColumns + col;
		if (side == 0 && gm.playerFormationCards != null && index < gm.playerFormationCards.Length)
		{
			return gm.playerFormationCards[index].cardQuantity;
		}
		return card.stackCardQuantity;
	}

	public void Show3DBattleUI(bool show)
	{
		battle3DRoot.SetActive(show);
	}

	public void TutorialAnimateCardAppearances()
	{
		StartAppearing(tutorialCardAppearInterval);
	}

	void StartAppearing(float interval)
	{
		if (appearRoutine != null)
		{
			StopCoroutine(appearRoutine);
		}
		CardsAppearing = true;
		appearRoutine = StartCoroutine(AnimateCardAppearances(interval));
	}

	IEnumerator AnimateCardAppearances(float interval)
	{
		for (int i = 0; i < battleCards.Count; i++)
		{
			battleCards[i].transform.localScale = Vector3.zero;
		}

		// cards pop in one after another, player side first
		for (int i = 0; i < battleCards.Count; i++)
		{
			StartCoroutine(ScaleIn(battleCards[i].transform));
			yield return new WaitForSeconds(interval);
		}

		yield return new WaitForSeconds(cardAppearTime);

		CardsAppearing = false;
		appearRoutine = null;
	}

	IEnumerator ScaleIn(Transform card)
	{
		for (float t = 0f; t < cardAppearTime; t += Time.deltaTime)
		{
			if (card == null)
			{
				yield break;
			}
			card.localScale = Vector3.one * (t / cardAppearTime);
			yield return null;
		}
		if (card != null)
		{
			card.localScale = Vector3.one;
		}
	}

	public void FadeOutRemainingPlayerCards()
	{
		for (int i = 0; i < battleCards.Count; i++)
		{
			if (battleCards[i].IsPlayerTeam && battleCards[i].myBattleState == CardBattleStateType.Alive)
			{
				battleCards[i].FadeOut(cardFadeOutTime);
			}
		}
	}

	/// <summary>
	/// Brings the rival creature closer as its defenders fall; returns how long the move takes.
	/// </summary>
	public float MoveCreatureBackground(int opponentCount)
	{
		float progress = initialOpponentCount > 0 ? 1f - (float)opponentCount / initialOpponentCount : 1f;
		StartCoroutine(Auto.MoveTo(creatureBackground, Vector3.Lerp(bgCreatureStartPosition, bgCreatureEndPosition, progress), bgCreatureMoveTime, Ease.Linear));
		return bgCreatureMoveTime;
	}

	/// <summary>
	/// The creature (group = creature id) comes to the front showing the piece that was won.
	/// </summary>
	public void MoveCreatureBackgroundToWinPosition(int group, int piece)
	{
		Sprite[,] sprites = SingletonPersistent<GameManager>.Instance.creatureSprites;
		if (sprites != null && group >= 0 && group < sprites.GetLength(0))
		{
			creatureBackgroundImage.sprite = sprites[group, 1];
		}
		Debug.Log("Creature " + group + " won piece " + piece);
		StartCoroutine(Auto.MoveTo(creatureBackground, bgCreatureWinPosition, bgCreatureMoveTime, Ease.Linear));
	}
}
