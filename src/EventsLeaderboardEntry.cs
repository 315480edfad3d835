/*
 * Fills one leaderboard row's text meshes and keeps the row's social data and board type in public
 * fields.
 */
using UnityEngine;

/// <summary>
/// One leaderboard row: rank, player name and score (for a "raid" board, the damage dealt).
/// </summary>
public class EventsLeaderboardEntry : MonoBehaviour
{
    public tk2dTextMesh RankText;
    public tk2dTextMesh NameText;
    public tk2dTextMesh ScoreText;
    public GameObject ScoreIconAnchor;
    public SocialData Social;
    public string LeaderboardType;

    public void Setup(string screenName, int rank, double score, SocialData socialData, GameObject scoreIcon, string leaderboardType)
    {
        Social = socialData;
        LeaderboardType = leaderboardType;
        // A rank of zero or less shows as a dash.
        RankText.text = rank > 0 ? rank.ToString() : "-";
        RankText.Commit();
        NameText.text = screenName;
        NameText.Commit();
        // The score uses N0 grouping without decimals, so 1234567.4 shows as 1,234,567 in an
        // English culture. Raid boards prefix the score with the localized damage label.
        ScoreText.text = (leaderboardType == "raid" ? HB.Loc("guildraid_damage") + " " : string.Empty) + score.ToString("N0");
        ScoreText.Commit();
        if (scoreIcon != null)
        {
            ScoreIconAnchor.AddChild(scoreIcon);
        }
    }
}
