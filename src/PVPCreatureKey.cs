/*
 * Drives one key slot on the PVP creature screen. AssignCreature and AssignKeyId store the
 * creature's cards and the piece this slot stands for, and SetKeySlot reads both. SetKeySlot tints
 * the key, bar and text, then either covers the key with the bar and a lock, or parks the bar off
 * screen. A freshly gained piece that matches the BattleManager's current piece instead slides the
 * bar away with iTween and resets that current piece. Pressing the key reports its id to the
 * screen UI manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPCreatureKey : MonoBehaviour {
	
	private int keyId;
	private Card myMasterCreatureCard;
	private Card myDeckCreatureCard;
	[Header("Text Count")]
	public Text keyCountText;
	/// <summary>
	/// Holds the playerHasKey value from the previous SetKeySlot call, so the unlock animation
	/// fires only on a change from not owned to owned.
	/// </summary>
	private bool haskey;
	private float keyNotOwnedYPosition;
	private float keyOwnedYPosition = -46f;
	private float barOffScreenYPosition = 850f;
	private float barOnScreenYPosition = 87f;
	private float keyHighlightYPosition = 240f;
	private float barHighlightYPosition = 446f;
	[Header("Key and Bar")]
	public Image myKeyImage;
	public Image myBarImage;
	public Image myKeyText;
	private Color myKeyColor;
	public Transform spinnerParent;
	public GameObject myKeyImageParent;

	public Image myLockImage;
    
	/// <summary>
	/// Attaches spinner onto keys.
	/// </summary>
	/// <param name="targetSpinner">Target spinner.</param>
	public void AttachSelectedSpinner(Image targetSpinner){
		// Uses the key's color at 40% alpha; myKeyColor is set only in SetKeySlot, so before that
		// call the spinner comes out black.
		targetSpinner.color = new Color(myKeyColor.r, myKeyColor.g, myKeyColor.b, 0.4f);
		targetSpinner.transform.SetParent (spinnerParent);
		// Zeroing the local position after reparenting centres the spinner on spinnerParent.
		targetSpinner.transform.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// Tells the screen UI manager that this key's creature piece was selected.
	/// </summary>
	public void KeyPressed(){

		Singleton<PVPCreatureScreenUIManager>.Instance.SelectedNewCreaturePiece (keyId);
	}

	public void HighlightKey(bool highlight){
	}
	
	//========================================================================
	// GETS AND SETS
	//========================================================================

	/// <summary>
	/// Assigns the index of the key to what creature it is representing in the game
	/// </summary>
	/// <param name="id">a range from 0-5</param>
	public void AssignKeyId(int id){
		
		keyId = id;
	}

	/// <summary>
	/// Assigns creature.
	/// </summary>
	/// <param name="masterCard">Master card.</param>
	/// <param name="ownedDeckCard">Owned deck card.</param>
	public void AssignCreature(Card masterCard, Card ownedDeckCard){
		
		myMasterCreatureCard = masterCard;
		myDeckCreatureCard = ownedDeckCard;
		
	}

	public int GetKeyId(){
		
		return keyId;
		
	}
	
	/// <summary>
	/// Sets up the bar status.
	/// </summary>
	/// <param name="playerHasKey">If set to <c>true</c> player has key.</param>
	/// <param name="keyColor">Key color.</param>
	/// <param name="keyCount">Key count.</param>
	public void SetKeySlot(bool playerHasKey, Color keyColor, int keyCount){
		
		float myPosition = 0f;
		float finalKeyPosition = 0f;

		myKeyColor = keyColor;
		myBarImage.color = myKeyColor;
		myKeyImage.color = myKeyColor;
		myKeyText.color = myKeyColor;


		bool newCreatureGetUnlock = false;

		// Case with no owned deck card. For example, with keyId 3, current piece 3, playerHasKey
		// true, a previous haskey of false and keyCount 1, the bar animates away.
		if(  myDeckCreatureCard == null 
			&& playerHasKey != false
			&& !haskey
			&& keyId == Singleton<BattleManager>.Instance.currentPVPCreaturePiece
			&& keyCount == 1){

			newCreatureGetUnlock = true;

		}else{
			// An owned card below level 5 goes through the same check; a card at level 5 or above
			// never animates and falls to the static placement.
			if(  myDeckCreatureCard != null 
				&& myDeckCreatureCard.level < 5){	
				if(  playerHasKey 
					&& !haskey
					&& keyId == Singleton<BattleManager>.Instance.currentPVPCreaturePiece
					&& keyCount == 1){

					newCreatureGetUnlock = true;

				}

			}
		}

		if(newCreatureGetUnlock){
			MoveCreatureBarUp();
		}else{
			if(!playerHasKey){
				// When the piece is not owned, the bar sits at y 87 over the key and the lock is
				// shown.
				myPosition = barOnScreenYPosition;
				finalKeyPosition = keyNotOwnedYPosition;

				myKeyImageParent.transform.localPosition = new Vector3 (myKeyImageParent.transform.localPosition.x
					, finalKeyPosition
					, myKeyImageParent.transform.localPosition.z);


				myBarImage.transform.localPosition = new Vector3 (myBarImage.transform.localPosition.x
					, myPosition
					, myBarImage.transform.localPosition.z);


				myLockImage.gameObject.SetActive(true);

			}else if (playerHasKey){

				myLockImage.gameObject.SetActive(false);
				// When the piece is owned, the bar jumps to y 850, off screen, with no animation.
				myPosition = barOffScreenYPosition;
				finalKeyPosition = keyOwnedYPosition;

				myKeyImageParent.transform.localPosition = new Vector3 (myKeyImageParent.transform.localPosition.x
					, finalKeyPosition
					, myKeyImageParent.transform.localPosition.z);

				myBarImage.transform.localPosition = new Vector3 (myBarImage.transform.localPosition.x
					, myPosition
					, myBarImage.transform.localPosition.z);

			}
		}


		// Stored only after placement, so the next call compares against this call's state.
		haskey = playerHasKey;

		if (keyCountText != null) {
			
			keyCountText.text = keyCount.ToString ();

		} 
	}


	public void MoveCreatureBarUp(){

		myLockImage.gameObject.SetActive(false);

		iTween.MoveTo(myBarImage.gameObject, iTween.Hash(
			"y", barOffScreenYPosition,
			"time", 1.0f,
			"islocal", true,
			"easetype", iTween.EaseType.easeInOutQuad));
		// Clears the current piece so later SetKeySlot calls do not match it and replay the
		// animation unless it is set again.
		Singleton<BattleManager>.Instance.currentPVPCreaturePiece = -1;
	}
}
