/*
 * Button handlers for the store tabs: each switches UIManager to the matching store state, and the
 * help button defers to HelpBoxUIManager.
 */
using UnityEngine;

public class StoreSubScreen : MonoBehaviour {

	public void CandyButtonPressed() {
		UIManager.Instance.ChangeUIState(UIStateType.StoreCandies, true, false);
	}

	public void CardsButtonPressed() {
		UIManager.Instance.ChangeUIState(UIStateType.StoreCardPacks, true, false);
	}

	public void FishHeadButtonPressed() {
        UIManager.Instance.ChangeUIState(UIStateType.StoreFishheads, true, false);
    }
	public void HelpButtonPressed() {
		HelpBoxUIManager.Instance.StoreScreenHelpBoxButtonPressed();
	}
}
