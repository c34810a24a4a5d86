using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUIManager : Singleton<LeaderboardUIManager>
{
    public GameObject leaderboardPanel;
    public GridLayoutGroup loadedPlayersGrid;

    public void ShowLeaderboardPanel(bool show)
    {
        leaderboardPanel.SetActive(show);
        // PopulateOpponents is passed as the download callback, and the download starts on hide as
        // well as on show.
        SingletonPersistent<GameManager>.Instance.DownloadLeaderboardOpponents(PopulateOpponents);
    }
    
    public void PopulateOpponents()
    {
    }
}
