using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lower panel for one creature; it only stores the creature index for now.
/// </summary>
public class PVPCreatureLowerInfo : MonoBehaviour {
	
	public Image lowerBackground;
	int myCreatureID;
	
	/// <summary>
	/// Assigns the creature information.
	/// </summary>
	/// <param name="creatureIndex">The index of the creature being assigned/targeted.</param>
	public void AssignCreatureInfo(int creatureIndex){
 
		myCreatureID = creatureIndex;


	}
}
