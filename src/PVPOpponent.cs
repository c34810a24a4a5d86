/*
 * Serializable PVP opponent record holding identity, level, XP, score, rank and country, the Card
 * array of its formation, and a list of the creature pieces it has available.
 */
using System.Collections.Generic;

[System.Serializable]
public struct PVPOpponent
{
	public string key;

	public string username;

	public int level;

	public int xp;

	public int pieceRarity;

	public int leaderCardID;

	public Card[] formation;

	public int score;

	public int rank;

	public string countryCode;

	public List<CreaturePiece> availableCreaturePieces;
}
