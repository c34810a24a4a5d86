/*
 * Serializable pairing of a quest ID with the GameObjects that make up its path sections.
 */
using System;
using UnityEngine;

[Serializable]
public struct QuestPath
{
	public int questID;

	public GameObject[] pathSections;
}
