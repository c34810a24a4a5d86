/*
 * Builds a random enemy formation from GameManager's master deck and starts a local PVP battle
 * against it. GenerateRandomFormationCards fills a rows × columns array, choosing cards whose
 * weighted stat lies within average × (1 ± buffer) and taking the closest card seen after 500
 * misses. Slots past cardCount get placeholder cards with ID -1. InitFakePVPBattle copies the
 * result into opponentFormation by grid position, prepares UI and music, then waits for the card
 * animation before starting the battle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleGenerator : Singleton<BattleGenerator>
{
	public Card[] GenerateRandomFormationCards(int cardCount = 15,int averageStatPerCard = 200, float statBuffer = 0.6f, FactionType factionFilter = FactionType.None)
	{
		// A cardCount above rows × columns returns null and no formation is built.
		int maxCards = GameManager.Instance.formationRows * GameManager.Instance.formationColumns;
		if(cardCount > maxCards)
		{
			Debug.LogError("BattleGenerator Error. Cannot generate a formation more than 15 enemies");
			return null;
		}
		Card[] topPriorityCards = new Card[maxCards];

		float statBudget = averageStatPerCard * cardCount;
		bool isCardFound = false;
		// With the defaults, 200 and 0.6, a card is accepted when its weighted stat lies between
		// 80 and 320.
		float minStat = 1.0f - statBuffer;
		float maxStat = 1.0f + statBuffer;

		int direction = 1;
		int[] cardIndices = new int[maxCards]; 
		int i, j, counter, index;
		for(i = 0; i < GameManager.Instance.formationRows; i++)
		{
			for(j = 0; j < GameManager.Instance.formationColumns; j++)
			{
				// Slots in each row are ordered from the centre outward. With 5 columns and centre
				// column 2, j = 0..4 maps to columns 2, 1, 3, 0, 4.
				counter = Mathf.CeilToInt((float)j/2.0f);
				index = i * GameManager.Instance.formationColumns + j;
				cardIndices[index] = GameManager.Instance.formationColumns * i + GameManager.Instance.formationCenterColumn + counter * direction;
				direction *= -1;
			}
			direction = 1;
		}

		Card closestCard = new Card();
		for(int k = 0; k < topPriorityCards.Length; k ++)
		{
			isCardFound = false;
			// k runs through the rows in order, so rows fill one by one. With 7 cards and 5
			// columns, row 0 is full and row 1 gets columns 2 and 1 only.
			if(k >= cardCount)
			{
				// create Black Cards so it won't get generated back
				topPriorityCards[cardIndices[k]] = new Card();
				topPriorityCards[cardIndices[k]].cardID = -1;
				topPriorityCards[cardIndices[k]].cardType = CardType.None;
				continue;
			}

			int loopingEscape = 500;
			topPriorityCards[cardIndices[k]] = new Card(); // just as default
			do 
			{
				// Give it a number
				int randomIndex = Random.Range(0,GameManager.Instance.masterCharacterDeck.Length);
				Card currCard = GameManager.Instance.masterCharacterDeck[randomIndex];
				// In a do-while, continue jumps to the condition, so a disabled card is re-rolled
				// without using up the 500 misses.
				if(currCard.isEnabled == false)
					continue;

				// check its stat
				float rangeBuffer = 1.0f;
				// Medium range cards count attack × 1.5 at slot indices above formationColumns, so
				// attack 100 with defense 60 weighs 210, not 160.
				if(currCard.range == RangeType.Medium && cardIndices[k] > GameManager.Instance.formationColumns)
                {
                    rangeBuffer = 1.5f;
                }

				Debug.Log(averageStatPerCard + " vs " + (currCard.attack * rangeBuffer + currCard.defense) + " Range: " + currCard.range);
				if(currCard.attack * rangeBuffer + currCard.defense <= averageStatPerCard * maxStat && currCard.attack * rangeBuffer + currCard.defense >= averageStatPerCard * minStat)
				{
					statBudget -= (currCard.attack * rangeBuffer + currCard.defense);
					isCardFound = true;
					topPriorityCards[cardIndices[k]] = currCard;
					Debug.Log("Card added " + randomIndex);
				}
				else
				{
					loopingEscape--;

					int thisCardDifferenceFromStat = Mathf.RoundToInt(Mathf.Abs(averageStatPerCard - (currCard.attack * rangeBuffer + currCard.defense)));
					// closestCard carries over between slots, so a slot's fallback may be a card
					// seen while filling an earlier slot.
					int previousCardDifferenceFromStat = Mathf.RoundToInt(Mathf.Abs(averageStatPerCard - (closestCard.attack * rangeBuffer + closestCard.defense)));
					// check if currCard's stat is closer or not
					if(thisCardDifferenceFromStat < previousCardDifferenceFromStat)
					{
						closestCard = currCard;
					}

					if(loopingEscape <= 0)
					{
						// pick the closest card
						topPriorityCards[cardIndices[k]] = closestCard;
						// After a fallback the closest card is reset to a random deck card and the
						// miss counter goes back to 500.
						closestCard = GameManager.Instance.masterCharacterDeck[Random.Range(0,GameManager.Instance.masterCharacterDeck.Length)];
						Debug.Log("Card NEAREST to stat added: " + closestCard);
						loopingEscape = 500;
						isCardFound = true;
					}
				}

			} while (isCardFound == false && loopingEscape > 0);
		}

		return topPriorityCards;
	}

	public void InitFakePVPBattle()
	{
		PVPOpponent playerOpponent = new PVPOpponent();
		playerOpponent.formation = GenerateRandomFormationCards(15, 200, 0.6f);
		playerOpponent.rank = 12;
		playerOpponent.level = 13;
		
		PVPCreatureScreenUIManager.Instance.PlayerSelected(playerOpponent, null);
		BattleManager.Instance.currentPVPCreaturePiece = 4;
		
		// INIT GAMEMANAGER DATA
		GameManager.Instance.opponentFormation.Clear();
		// The formation array is stored row by row, so k walking rows then columns matches
		// GridPosition(i, j).
		int k = 0;
		for(int i = 0;i < GameManager.Instance.formationRows; i++)
		{
			for(int j = 0; j < GameManager.Instance.formationColumns; j++)
			{
				GridPosition newGP = new GridPosition(i,j);
				GameManager.Instance.opponentFormation.Add(newGP, playerOpponent.formation[k]);
				k++;
			}
		}
		
		LoadingScreenUIManager.Instance.Loading(true);
		PVPCreatureScreenUIManager.Instance.ShowPVPCreatureScreen(false, PVPCreatureScreenUIManager.Instance.selectedCreatureId);
		MapManager.Instance.ShowMap(false);
		// The battle type is set before the PrepareBattle calls below.
		BattleManager.Instance.currentBattleType = BattleType.PVPCreatureBattle;
		Battle3DUIManager.Instance.Show3DBattleUI(true);
		BattleUIManager.Instance.PrepareBattle();
		Battle3DUIManager.Instance.PrepareBattle();
		AudioManager.Instance.BeginBattleMusic();
		BattleUIManager.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.InBatte);
		
		StartCoroutine(BeginFakePVPBattle());
	}

	IEnumerator BeginFakePVPBattle()
	{
		// A short wait, then a check every frame until the card appearing animation ends.
		yield return new WaitForSeconds(0.1f);
		//wait until animation start first
		while(Battle3DUIManager.Instance.CardsAppearing)
		{
			// Polled every frame, so the battle starts only once CardsAppearing is false.
			yield return null;
		}
		// The server knows no generated opponent, so the battle is played out here.
		LoadingScreenUIManager.Instance.Loading(false);
		// Loading is hidden just before the battle starts, so the screen covers the whole wait.
		BattleManager.Instance.StartRandomizedBattle();
	}
}
