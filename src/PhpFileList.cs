/*
 * Holds the backend URL templates used by HttpManager with string.Format.
 */
using UnityEngine;

public class PhpFileList : MonoBehaviour
{
    /// <summary>
    /// {0} in each leaderboard template and in the player data template is the player's social id.
    /// </summary>
    public const string getDailyLeaderboardDataUrl = "https://game-backend.example/getDailyLeaderboardData.php?playerId={0}";
    public const string getWeeklyLeaderboardDataUrl = "https://game-backend.example/getWeeklyLeaderboardData.php?playerId={0}";
    public const string getNormalOverallLeaderboardDataUrl = "https://game-backend.example/getOverallNormalLeaderboardData.php?playerId={0}";
    public const string getDuelOverallLeaderboardDataUrl = "https://game-backend.example/getOverallDuelLeaderboardData.php?playerId={0}";
    public const string getPlayerDataUrl = "https://game-backend.example/getPlayerData.php?playerId={0}&versionId=1";
    /// <summary>
    /// Placeholders in order: social id, score, mastery as the multiplier, items JSON string; the
    /// duel win template drops the score.
    /// </summary>
    public const string dailyScorePostUrl = "https://game-backend.example/dailyScorePost.php?playerId={0}&score={1}&multiplier={2}&itemsList={3}";
    public const string duelWinPostUrl = "https://game-backend.example/duelWin.php?playerId={0}&multiplier={1}&itemsList={2}";
    /// <summary>
    /// {0} is the social id and {1} the local user's name from Unity's Social API.
    /// </summary>
    public const string authenticationUrl = "https://game-backend.example/authentication.php?user={0}&username={1}";
}
