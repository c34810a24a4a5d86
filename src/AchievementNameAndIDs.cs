/*
 * Serializable record holding a private serialized name plus Game Center and Google Play Services
 * ID strings.
 */
using UnityEngine;

[System.Serializable]
public class AchievementNameAndIDs
{
	[SerializeField]
	private string nameFromEnum;
	public string GameCenterID;
	public string GooglePlayServicesID;
}
