using UnityEngine;

/// <summary>
/// Lays out one creature's keys, one per piece in the master card's creaturePieces list.
/// </summary>
public class PVPCreatureKeysGroup : MonoBehaviour {
	
	public Camera myCamera;
	public PVPCreatureKey[] myKeys;
	public Transform spinnerLayerParent;
	private int myCreatureID;
	private int myCreatureLevel;
	
	void FixedUpdate(){
	}
	
	/// <summary>
	/// Assigns creature info.
	/// </summary>
	/// <param name="creatureIndex">Creature index.</param>
	/// <param name="creatureLevel">Creature level.</param>
	public void AssignCreatureInfo(int creatureIndex, int creatureLevel){
		
		myCreatureID = creatureIndex;
		myCreatureLevel = creatureLevel;
		
		// Keys are rebuilt on every assignment, so calling this again refreshes counts and
		// colours.
		UpdateKeysByAvailability();
		
	}
	
	public int GetMyCreatureID(){
		
		return myCreatureID;
		
	}

	public void PlaceSpinnerAt(int index){
	}

	/// <summary>
	/// Highlights one key and assigns a Cached Spinner to a particular position
	/// </summary>
	/// <param name="keyIndexToHighlight">Key index to highlight.</param>
	public void HighlightKey(int keyIndexToHighlight){
		
		for(int i = 0; i < myKeys.Length; i++){
			
			if(myKeys [i].GetKeyId () == keyIndexToHighlight){
				
				PlaceSpinnerAt (i);
				
				myKeys [i].HighlightKey (true);
				
			}else{
				
				
				myKeys [i].HighlightKey (false);
				
				
			}
		}
		
	}

	/// <summary>
	/// Marks the key as selected.
	/// </summary>
	/// <param name="highlight">If set to <c>true</c> if its selected.</param>
	/// <param name="index">What key to highlight.</param>
	public void MarkKeyAsSelected(bool highlight, int index){

		// Guards a direct array index; HighlightKey instead matches by key id.
		if(index < 0 || index >=  myKeys.Length){

			Debug.LogWarning ("Key Index is out of range!");
			return;
		}

		myKeys [index].HighlightKey (highlight);
	

		if(highlight){	
			
			// move spinner
			PlaceSpinnerAt(index);

		}
	}
	
	//========================================================================
	// Main functions of script
	//========================================================================

	
	
	/// <summary>
	/// Updates the keys by availability.
	/// </summary>
	private void UpdateKeysByAvailability(){
		
		bool ownsCreature = false;
		Card ownedDeckCard = null;
		
		//search through the owned deck cards
		for(int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++){
			
			if(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == myCreatureID ){
				
				ownsCreature = true;
				ownedDeckCard = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i];
				
				break;
			}
		}
		
		bool playerHasKey = false;
		Color keyColor;
		for (int i = 0; i < myKeys.Length; i++) {
			
			myKeys[i].AssignCreature (SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[myCreatureID], ownedDeckCard);
			// Assumes creaturePieces holds at least as many entries as myKeys, else this throws.
			myKeys[i].AssignKeyId( SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[myCreatureID].creaturePieces [i] );
			
			myKeys[i].myKeyImage.sprite = SingletonPersistent<GameManager>.Instance.creatureKeyImages[myCreatureID];
			playerHasKey = false;
			int myKeyCount = 0;
			for (int j = 0; j < SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Count; j++) {
				
				// The count is how many times this piece id appears in playerStats.creaturePieces,
				// so duplicates add up. At level 5 every entry matches, e.g. 7 pieces held gives
				// each key a count of 7.
				if( SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[myCreatureID].creaturePieces [i] ==  SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces [j]
					|| (ownedDeckCard != null && ownedDeckCard.level == 5) ){
					
					playerHasKey = true;
					myKeyCount++;
				}
			}
			
			if(ownedDeckCard != null && ownedDeckCard.level < 5){
				
				
				// Colour index is the level, so levels 0 to 4 need creatureKeyColors to have at
				// least 5 entries; level 5 and above take the last colour and unowned takes the
				// first.
				keyColor = SingletonPersistent<GameManager>.Instance.creatureKeyColors[ownedDeckCard.level];
				
			}else if(ownedDeckCard != null && ownedDeckCard.level >= 5){
				
				
				keyColor = SingletonPersistent<GameManager>.Instance.creatureKeyColors[SingletonPersistent<GameManager>.Instance.creatureKeyColors.Length - 1];
				
			}else{
				
				
				
				keyColor = SingletonPersistent<GameManager>.Instance.creatureKeyColors[0];
				
			}
			
			//Assigns information for the individual key
			myKeys[i].SetKeySlot(playerHasKey, keyColor, myKeyCount);
			
			
		}
		
	}
	
	

	
}
