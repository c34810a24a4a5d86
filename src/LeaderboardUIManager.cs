/*
 * Shows the leaderboard panel and builds its rows: each opponent from GameManager's latest
 * download becomes an entry row under the grid, with rank, username and level shown as the score.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUIManager : Singleton<LeaderboardUIManager>
{
    public GameObject leaderboardPanel;
    public GridLayoutGroup loadedPlayersGrid;
    public GameObject leaderboardEntryPrefab;

    public void ShowLeaderboardPanel(bool show)
    {
        leaderboardPanel.SetActive(show);
        // The download is requested whether showing or hiding, with PopulateOpponents handed to
        // GameManager alongside it.
        SingletonPersistent<GameManager>.Instance.DownloadLeaderboardOpponents(PopulateOpponents);
    }
    
    public void PopulateOpponents()
    {
        // A row per player of the last download, replacing the rows of the one before.
        foreach (LeaderboardEntryItem old in loadedPlayersGrid.GetComponentsInChildren<LeaderboardEntryItem>(true))
        {
            // The true argument includes inactive rows, so hidden rows are destroyed too.
            Destroy(old.gameObject);
        }
        LeaderboardOpponent[] opponents = SingletonPersistent<GameManager>.Instance.currentLeaderboardOpponents;
        // A null list leaves the grid empty, since the old rows are already gone.
        if (opponents == null)
        {
            return;
        }
        foreach (LeaderboardOpponent o in opponents)
        {
            GameObject row = Instantiate(leaderboardEntryPrefab);
            // false keeps the prefab's local layout values under the grid instead of its world
            // position.
            row.transform.SetParent(loadedPlayersGrid.transform, false);
            Player p = new Player();
            p.playerName = o.username;
            row.GetComponent<LeaderboardEntryItem>().PopulateLeaderboardEntry(o.rank, p, o.level);
        }
    }
}
