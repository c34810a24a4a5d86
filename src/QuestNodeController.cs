using UnityEngine;

public class QuestNodeController : MonoBehaviour {

    public Renderer myRenderer;
    /// <summary>
    /// questID is not read here; AssignQuest stores the value in myQuestID.
    /// </summary>
    public int questID;
    private int myQuestID;

    //need to know if quest was already completed when initializing graphics;
    //if that's the case, we don't need to play effects when clicking completed noids
    private QuestCompletionStatus myQuestStatus;

    public bool isRegionNode;

    public QuestPathController region {
        get;
        private set;
    }

    public void AssignQuest(int questID, QuestPathController region) {

        myQuestID = questID;
        this.region = region;

    }

    public void SetCompletedStatus(QuestCompletionStatus questStatus) {
        myQuestStatus = questStatus;
    }

    public void QuestNodeTapped() {
        Debug.Log("Quest tapped " + myQuestID);

    }

    //used at startup when a set of quests have already been completed, so this will tint already-completed nodes
    //Bad name, should be called when quests are completed
    public void QuestCompleted(int _questID)
    {
        // Effects only play for nodes that were not complete when their status was set, so a node
        // that was already complete does not play them again.
        if (myQuestStatus == QuestCompletionStatus.NotComplete)
        {
            Vector3 nodePosition = transform.position;

			// Region nodes and area nodes spawn different completion effects at the node's world
			// position.
			if(!isRegionNode)
			{	Singleton<EffectManager>.Instance.SpawnAreaCompleteEffect(nodePosition);
			}
			else
			{	Singleton<EffectManager>.Instance.SpawnRegionCompleteEffect(nodePosition);
			}
		}
    }

    public void LoadBattleGenerator() {
        Singleton<BattleGenerator>.Instance.InitFakePVPBattle();
    }

}
