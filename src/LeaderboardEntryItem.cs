/*
 * Fills one leaderboard row's rank, player name and score texts; the avatar image is not set here.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryItem : MonoBehaviour
{
    public Text rankText;
    public Text playerNameText;
    public Text scoreText;
    public Image playerAvatarImage;

    public void PopulateLeaderboardEntry(int rank, Player p, int score)
    {
        rankText.text = rank.ToString();
        playerNameText.text = p.playerName;
        scoreText.text = score.ToString();
    }
}
