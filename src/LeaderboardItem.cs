/*
 * Holds one leaderboard row's texts and its item string; clicking the row opens the shared player
 * popup and copies this row into it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public Text nameText, rank, score, multiplier, duelRanking;
    public string dressString;
    public LeaderboardPlayerPopup pop;

    public void Initialize(string name, string ranking, string score)
    {
        nameText.text = name;
        rank.text = ranking;
        this.score.text = score;
    }

    public void OnClickedFromLB(){
        pop.Open();
        pop.Dress(this);
    }
}
