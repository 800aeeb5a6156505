/*
 * Popup for one leaderboard player: opening and closing also toggle a separate object, and Dress
 * rebuilds the character from the row's JSON item string and copies the row's five texts.
 */
using UnityEngine;

public class LeaderboardPlayerPopup : PopUp {
    public GameObject go;
    public LeaderboardItem lbItem;
    public Dresser dresser;

    public override void Open() {
        base.Open();
        go.SetActive(true);
    }

    public override void Close() {
        base.Close();
        go.SetActive(false);
    }

    public void Dress(LeaderboardItem lb){
        dresser.DressWithJSON(lb.dressString);
        lbItem.rank.text = lb.rank.text;
        lbItem.nameText.text = lb.nameText.text;
        lbItem.multiplier.text = lb.multiplier.text;
        lbItem.score.text = lb.score.text;
        lbItem.duelRanking.text = lb.duelRanking.text;
    }
}
