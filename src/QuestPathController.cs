using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One region of the journey map: a node per quest of the region plus the region's end node, and
/// a path bar per quest from its node to the next one, filled with the quest's progress.
/// Built in code by MapManager.
/// </summary>
public class QuestPathController : MonoBehaviour
{
	public int questLand;
	public int questRegion;
	public float nodeSpacing = 2f;

	public List<int> questIDs = new List<int>();
	public List<QuestNodeController> questNodes = new List<QuestNodeController>();
	public List<MapBarController> pathBars = new List<MapBarController>();

	/// <summary>
	/// Node i starts quest i's path; the last node (id = last quest + 1) is the region node.
	/// </summary>
	public void BuildPath(int land, int region, List<Quest> quests)
	{
		questLand = land;
		questRegion = region;

		for (int i = 0; i <= quests.Count; i++)
		{
			int nodeID = i < quests.Count ? quests[i].QuestID : quests[quests.Count - 1].QuestID + 1;
			GameObject nodeObject = new GameObject("QuestNode " + nodeID);
			nodeObject.transform.SetParent(transform);
			nodeObject.transform.localPosition = new Vector3(i * nodeSpacing, 0f, 0f);

			QuestNodeController node = nodeObject.AddComponent<QuestNodeController>();
			node.questID = nodeID;
			node.isRegionNode = i == quests.Count;
			node.AssignQuest(nodeID, this);
			questNodes.Add(node);
		}

		for (int i = 0; i < quests.Count; i++)
		{
			questIDs.Add(quests[i].QuestID);

			GameObject barObject = new GameObject("QuestPathBar " + quests[i].QuestID);
			barObject.transform.SetParent(transform);
			barObject.transform.position = questNodes[i].transform.position;

			MapBarController bar = barObject.AddComponent<MapBarController>();
			bar.barBackgroundCube = new GameObject("BarBackground");
			bar.barBackgroundCube.transform.SetParent(barObject.transform);
			bar.progressBarCube = new GameObject("BarProgress");
			bar.progressBarCube.transform.SetParent(barObject.transform);
			bar.DrawPath(questNodes[i].gameObject, questNodes[i + 1].gameObject);
			bar.SetProgressBar(0f);
			pathBars.Add(bar);
		}
	}

	public float GetPathProgress(int questID)
	{
		return pathBars[questIDs.IndexOf(questID)].progressBarCube.transform.localScale.z;
	}

	public void SetPathProgress(int questID, float progress)
	{
		pathBars[questIDs.IndexOf(questID)].SetProgressBar(progress);
	}

	/// <summary>
	/// The point on the quest's path at that progress, e.g. 0.5 is halfway to the next node.
	/// </summary>
	public Vector3 GetRailPosition(int questID, float progress)
	{
		int index = questIDs.IndexOf(questID);
		return Vector3.Lerp(questNodes[index].transform.position, questNodes[index + 1].transform.position, Mathf.Clamp01(progress));
	}
}
