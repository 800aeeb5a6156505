/*
 * Builds the leaderboards scene. It makes a panel with a grid of 99 inactive rows, a loading
 * object that holds a dots label, title and type texts, and a reward button. It also makes daily
 * and weekly reward popups and one player popup that every grid row points to. Item builds one row
 * with its five text labels, and RewardsList builds a reward popup with six slots and a percentage
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void Leaderboards()
    {
        GameObject canvas = Obj("Leaderboards");
        LeaderboardsPanel panel = Add<LeaderboardsPanel>("LeaderboardsPanel", canvas.transform);
        panel.gridObject = Obj("Grid", panel.transform);
        // All 99 rows start inactive.
        LeaderboardItem[] items = Many(99, i => Item("Row" + i, panel.gridObject.transform, false));
        panel.loadingObject = Loading(panel.transform);
        panel.dots = Label("Dots", panel.loadingObject.transform);
        panel.titleText = Label("Title", panel.transform);
        panel.typeButtonText = Label("TypeButton", panel.transform);
        panel.typeButtonText2 = Label("TypeButton2", panel.transform);
        panel.textTimeLeft = Label("TimeLeft", panel.transform);
        panel.rewardButton = Obj("RewardButton", panel.transform);
        panel.dailyRewards = RewardsList("DailyRewards", canvas.transform);
        panel.weeklyRewards = RewardsList("WeeklyRewards", canvas.transform);

        LeaderboardPlayerPopup pop = Popup<LeaderboardPlayerPopup>("PlayerPopup", canvas.transform);
        // The popup's own row starts active, unlike the grid rows.
        pop.lbItem = Item("PlayerRow", pop.transform, true);
        pop.go = Obj("PlayerShowcase", pop.transform, false);
        pop.dresser = MakeDresser("Showcase", pop.go.transform, true);
        // The rows are made before the popup, so each row is linked to it only after the popup
        // exists.
        foreach (LeaderboardItem item in items) item.pop = pop;

        SceneTools(canvas.transform);
    }

    // A leaderboard row: name, score, place (the score field), mastery and duel rating texts.
    static LeaderboardItem Item(string name, Transform parent, bool active)
    {
        LeaderboardItem item = Add<LeaderboardItem>(name, parent, active);
        item.nameText = Label("Name", item.transform);
        item.rank = Label("Score", item.transform);
        item.score = Label("Place", item.transform);
        item.multiplier = Label("Mastery", item.transform);
        item.duelRanking = Label("Rating", item.transform);
        return item;
    }

    static RewardsListPopup RewardsList(string name, Transform parent)
    {
        RewardsListPopup list = Popup<RewardsListPopup>(name, parent);
        // Six reward slots, named Reward0 to Reward5.
        list.itemsList = Many(6, i => Obj("Reward" + i, list.transform));
        list.yourPercantageText = Label("YourPercentage", list.transform);
        return list;
    }
}
