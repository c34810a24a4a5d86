using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The journey map's logic: builds a quest path per land region from GameManager's quests, fills
/// the paths and nodes with the player's progress, moves the map camera along the paths, and opens
/// the quest battle of a selected node. MapUIManager is its UI half.
/// </summary>
public class MapManager : Singleton<MapManager>
{
	public Transform camTransform;
	public GameObject mapRoot;
	public GameObject rewardBox;

	public Vector3 regionSpacing = new Vector3(0f, 0f, 6f);
	public Vector3 cameraOffset = new Vector3(0f, 6f, -8f);		// camera above a quest path in battle
	public Vector3 mapViewOffset = new Vector3(0f, 12f, -14f);	// camera above the map when browsing
	public float pathProgressTime = 0.5f;
	public float rewardBoxShowTime = 1.5f;

	private List<QuestPathController> questPaths = new List<QuestPathController>();
	private Dictionary<int, QuestPathController> pathsByQuest = new Dictionary<int, QuestPathController>();
	private Dictionary<int, List<QuestNodeController>> nodesByQuest = new Dictionary<int, List<QuestNodeController>>();
	private Coroutine cameraRoutine;

	public void Initialize()
	{
		for (int i = 0; i < questPaths.Count; i++)
		{
			Destroy(questPaths[i].gameObject);
		}
		questPaths.Clear();
		pathsByQuest.Clear();
		nodesByQuest.Clear();

		// quests of one land region make one path, in quest order
		Quest[] quests = SingletonPersistent<GameManager>.Instance.quests;
		var regions = new Dictionary<string, List<Quest>>();
		var regionOrder = new List<string>();
		for (int i = 0; i < quests.Length; i++)
		{
			string key = quests[i].QuestLand + "-" + quests[i].QuestRegion;
			if (!regions.ContainsKey(key))
			{
				regions[key] = new List<Quest>();
				regionOrder.Add(key);
			}
			regions[key].Add(quests[i]);
		}

		for (int i = 0; i < regionOrder.Count; i++)
		{
			List<Quest> regionQuests = regions[regionOrder[i]];
			GameObject pathObject = new GameObject("QuestPath " + regionOrder[i]);
			pathObject.transform.SetParent(mapRoot.transform);
			pathObject.transform.localPosition = regionSpacing * i;

			QuestPathController path = pathObject.AddComponent<QuestPathController>();
			path.BuildPath(regionQuests[0].QuestLand, regionQuests[0].QuestRegion, regionQuests);
			questPaths.Add(path);

			for (int q = 0; q < regionQuests.Count; q++)
			{
				pathsByQuest[regionQuests[q].QuestID] = path;
			}
			for (int n = 0; n < path.questNodes.Count; n++)
			{
				List<QuestNodeController> nodes;
				if (!nodesByQuest.TryGetValue(path.questNodes[n].questID, out nodes))
				{
					nodes = new List<QuestNodeController>();
					nodesByQuest[path.questNodes[n].questID] = nodes;
				}
				nodes.Add(path.questNodes[n]);
			}
		}

		UpdateQuestPathProgress();
		UpdateQuestNodeProgress();
	}

	public void PlayerStatsDownloaded()
	{
		UpdateQuestPathProgress();
		UpdateQuestNodeProgress();

		Player stats = SingletonPersistent<GameManager>.Instance.playerStats;
		SetCameraRailPosition(stats.currentQuest, stats.currentAreaCardsKilled);
	}

	/// <summary>
	/// Paths before the current quest are full, the current one shows the area cards killed, later
	/// ones are empty.
	/// </summary>
	public void UpdateQuestPathProgress()
	{
		Player stats = SingletonPersistent<GameManager>.Instance.playerStats;
		foreach (var pair in pathsByQuest)
		{
			float progress = 0f;
			if (pair.Key < stats.currentQuest)
			{
				progress = 1f;
			}
			else if (pair.Key == stats.currentQuest)
			{
				progress = GetPathFraction(pair.Key, stats.currentAreaCardsKilled);
			}
			pair.Value.SetPathProgress(pair.Key, progress);
		}
	}

	/// <summary>
	/// Nodes reached before are complete; nodes not reached yet play their effect when completed.
	/// </summary>
	public void UpdateQuestNodeProgress()
	{
		int currentQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
		foreach (var pair in nodesByQuest)
		{
			QuestCompletionStatus status = pair.Key < currentQuest ? QuestCompletionStatus.Completed
				: pair.Key == currentQuest ? QuestCompletionStatus.Current : QuestCompletionStatus.NotComplete;
			for (int i = 0; i < pair.Value.Count; i++)
			{
				pair.Value[i].SetCompletedStatus(status);
			}
		}
	}

	public void ShowMap(bool show)
	{
		mapRoot.SetActive(show);
		Singleton<MapUIManager>.Instance.ShowMapScreen(show);
	}

	/// <summary>
	/// Opens a quest battle: the quest's formation is requested, and its arrival sets the battle
	/// up (GameManager.QuestDetailsReceived -> BattleManager.SetupQuestBattle).
	/// </summary>
	public void QuestNodeSelected(int questID)
	{
		Debug.Log("Quest node selected " + questID);
		Player stats = SingletonPersistent<GameManager>.Instance.playerStats;
		SetCameraRailPosition(questID, questID == stats.currentQuest ? stats.currentAreaCardsKilled : 0);

		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		SingletonPersistent<GameManager>.Instance.RequestQuestDetails(questID);
	}

	/// <summary>
	/// The map follows the creature chosen on the journey screen: its current quest, or its first.
	/// </summary>
	public void SetCreatureID(int creatureID)
	{
		Player stats = SingletonPersistent<GameManager>.Instance.playerStats;
		Quest[] quests = SingletonPersistent<GameManager>.Instance.quests;
		int currentQuest = Mathf.Min(stats.currentQuest, quests.Length - 1);
		if (quests[currentQuest].QuestCreatureID == creatureID)
		{
			SetCameraRailPosition(currentQuest, stats.currentAreaCardsKilled);
			return;
		}
		for (int i = 0; i < quests.Length; i++)
		{
			if (quests[i].QuestCreatureID == creatureID)
			{
				SetCameraRailPosition(quests[i].QuestID);
				return;
			}
		}
	}

	public void MoveToMapView()
	{
		Player stats = SingletonPersistent<GameManager>.Instance.playerStats;
		if (DoesPathExistForQuest(stats.currentQuest))
		{
			Vector3 target = pathsByQuest[stats.currentQuest].GetRailPosition(stats.currentQuest, GetPathFraction(stats.currentQuest, stats.currentAreaCardsKilled));
			MoveCamera(target + mapViewOffset);
		}
	}

	public void SetCameraRailPosition(int questID, int cardsKilled = 0)
	{
		if (DoesPathExistForQuest(questID))
		{
			MoveCamera(pathsByQuest[questID].GetRailPosition(questID, GetPathFraction(questID, cardsKilled)) + cameraOffset);
		}
	}

	void MoveCamera(Vector3 target)
	{
		if (cameraRoutine != null)
		{
			StopCoroutine(cameraRoutine);
		}
		cameraRoutine = StartCoroutine(MoveCameraTo(target, SingletonPersistent<GameManager>.Instance.pathCameraMoveTime));
	}

	IEnumerator MoveCameraTo(Vector3 target, float time)
	{
		Vector3 start = camTransform.position;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			camTransform.position = Vector3.Lerp(start, target, t / time);
			yield return null;
		}
		camTransform.position = target;
		cameraRoutine = null;
	}

	/// <summary>
	/// Fills the quest's path to amount area cards killed (of QuestAreaCardTotal), then calls
	/// onComplete; a quest without a path calls it at once.
	/// </summary>
	public void AnimateQuestPathProgress(int questID, float amount, bool animate, Action onComplete = null)
	{
		if (!DoesPathExistForQuest(questID))
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		float target = GetPathFraction(questID, amount);
		if (animate)
		{
			StartCoroutine(AnimatePath(pathsByQuest[questID], questID, target, onComplete));
		}
		else
		{
			pathsByQuest[questID].SetPathProgress(questID, target);
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}

	IEnumerator AnimatePath(QuestPathController path, int questID, float target, Action onComplete)
	{
		float start = path.GetPathProgress(questID);
		for (float t = 0f; t < pathProgressTime; t += Time.deltaTime)
		{
			path.SetPathProgress(questID, Mathf.Lerp(start, target, t / pathProgressTime));
			yield return null;
		}
		path.SetPathProgress(questID, target);

		if (onComplete != null)
		{
			onComplete();
		}
	}

	float GetPathFraction(int questID, float cardsKilled)
	{
		int total = SingletonPersistent<GameManager>.Instance.quests[questID].QuestAreaCardTotal;
		return total > 0 ? Mathf.Clamp01(cardsKilled / total) : 1f;
	}

	public void CompleteNode(int questID)
	{
		List<QuestNodeController> nodes;
		if (nodesByQuest.TryGetValue(questID, out nodes))
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].QuestCompleted(questID);
				nodes[i].SetCompletedStatus(QuestCompletionStatus.Completed);
			}
		}
	}

	public bool DoesPathExistForQuest(int questID)
	{
		return pathsByQuest.ContainsKey(questID);
	}

	/// <summary>
	/// A reward box drops on the quest path where the card that carried it fell.
	/// </summary>
	public void ShowRewardBox(int questID, int cardsKilled, bool show)
	{
		if (show && DoesPathExistForQuest(questID))
		{
			rewardBox.transform.position = pathsByQuest[questID].GetRailPosition(questID, GetPathFraction(questID, cardsKilled));
		}
		rewardBox.SetActive(show);
		if (show)
		{
			StartCoroutine(HideRewardBox());
		}
	}

	IEnumerator HideRewardBox()
	{
		yield return new WaitForSeconds(rewardBoxShowTime);
		rewardBox.SetActive(false);
	}
}
