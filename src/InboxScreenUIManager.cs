/*
 * Singleton holding the inbox panel and slot prefab references, with public methods that inbox
 * buttons can be wired to.
 */
using UnityEngine;

public class InboxScreenUIManager : Singleton<InboxScreenUIManager>  {	
	
	#region Components
	public GameObject inboxPanel;	
	public GameObject inboxSlotPrefab;	
	
	#region Methods
	public void InboxScreenReceiveAllButtonPressed() {
	}
	
	public void InboxScreenMenuButtonPressed() {
	}
	
	public void InboxScreenBackButtonPressed() {
	}
	#endregion Methods
	#endregion Components
}
