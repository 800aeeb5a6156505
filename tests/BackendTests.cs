/*
 * Runs the game against a local Backend on a free port and checks what each side ends up holding.
 * The constructor points the game at that Backend through GAME_SERVER and GAME_HTTP_PORT. Rankings
 * signs an account in through PLAYER_ID and PLAYER_NAME and opens the leaderboards. The tests then
 * compare the Backend's Players records with the game's static state and panels. Dispose stops the
 * Backend and clears the per-account variables, so the next test starts from a different identity.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game against the backend stand-in, started here on a free port.</summary>
public class BackendTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own Backend, port and
    /// player table.
    /// </summary>
    readonly Backend backend = new Backend("127.0.0.1");

    public BackendTests()
    {
        // Binding port 0 makes the OS pick a free port. The listener is stopped again at once so
        // that Backend can bind that same port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        backend.Start(port);
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1");
        Environment.SetEnvironmentVariable("GAME_HTTP_PORT", port.ToString());
    }

    public void Dispose()
    {
        backend.Stop();
        foreach (string name in new[] { "GAME_HTTP_PORT", "PLAYER_ID", "PLAYER_NAME" }) Environment.SetEnvironmentVariable(name, null);
    }

    // That account presses Rankings on the main menu, with a score held back as a survival game over
    // without a social id leaves it in SetupManager.tempHighScore.
    static void Rankings(string prefs, string id, string name, int waitingScore = 0)
    {
        Environment.SetEnvironmentVariable("PLAYER_ID", id);
        Environment.SetEnvironmentVariable("PLAYER_NAME", name);
        Play.Start(prefs, "wait 1");
        // The score is set after startup, just before the press, so only the Rankings flow can
        // send it.
        SetupManager.tempHighScore = waitingScore;
        Play.Then("press MainMenuPanel.RankingsClicked true", "wait 2");
    }

    [Fact]
    public void RankingsSignsInSendsTheWaitingScoreOnceAndOpensTheLeaderboards()
    {
        Rankings(Play.NewPrefs(), "ana", "Ana Lee", 30);

        // The same press that sent the score has loaded scene 6.
        Assert.Equal(6, Engine.sceneIndex);
        Assert.Equal("ana", (string)SetupManager.socialId);
        Assert.Equal("Ana Lee", backend.Players["ana"].Name);
        Assert.Equal(30, backend.Players["ana"].BestScore);
        // The held score is reset to 0 once sent, so pressing Rankings again would not send it a
        // second time.
        Assert.Equal(0, SetupManager.tempHighScore);
    }

    [Fact]
    public void LeaderboardShowsTwoAccountsInScoreOrderAndOwnPercentage()
    {
        Rankings(Play.NewPrefs(), "bo", "Bo", 50);
        // Bo is signed in before Ana but with the higher score, so the row order must come from
        // scores, not from sign-in order.
        Rankings(Play.NewPrefs(), "ana", "Ana Lee", 30);

        LeaderboardsPanel panel = Play.Find<LeaderboardsPanel>();
        LeaderboardItem[] rows = panel.leaderboardItems;
        // Each row's rank text holds the score and its score text holds the ordinal, so joining
        // them gives "Bo 50 1st".
        Assert.Equal(new[] { "Bo 50 1st", "Ana Lee 30 2nd" }, rows.Take(2).Select(r => r.nameText.text + " " + r.rank.text + " " + r.score.text));
        // Only as many rows are active as there are players, and here there are two.
        Assert.False(rows[2].gameObject.activeSelf);
        Assert.Equal(Translator.TranslateText("youAreAtTopPercentage") + 100, panel.dailyRewards.yourPercantageText.text);
    }

    [Fact]
    public void StartupDataGrantsAPendingRewardAndTakesRatingAndDuelAddress()
    {
        string prefs = Play.NewPrefs();
        // This first run only registers ana and fills the prefs file that the second start reuses.
        Rankings(prefs, "ana", "Ana Lee");
        backend.Players["ana"].Mu = 30;
        backend.Reward("ana", true, "1;50");
        SetupManager.duelIp = null;

        // Same prefs file, so the game starts again as ana and picks up the Mu, reward and duel
        // address from the startup data.
        Play.Start(prefs, "wait 2");

        GotRewardPopup popup = Play.Find<GotRewardPopup>();
        Assert.True(popup.isOpen);
        Assert.Equal("50", popup.amountText.text);
        Assert.Equal(50, (int)EconomyManager.GetInstance().jades);
        Assert.Equal("1200", Engine.Find<Text>().First(t => t.name == "Rating").text);
        Assert.Equal("127.0.0.1", SetupManager.duelIp);
        // The Backend drops the reward once it has been granted, so it is not granted again on a
        // later startup.
        Assert.Null(backend.Players["ana"].DailyReward);
    }

    [Fact]
    public void OrdinalSuffixes()
    {
        // The 11–13 teens take "th" whatever their last digit, and so does 111, while 21 takes
        // "st".
        Assert.Equal("1st 2nd 3rd 4th 11th 12th 13th 21st 111th", string.Join(" ", new[] { 1, 2, 3, 4, 11, 12, 13, 21, 111 }.Select(CurrencyTools.Ordinal)));
    }

    [Fact]
    public void RewardBracketsDifferBetweenDailyAndWeekly()
    {
        Play.Start(Play.NewPrefs(), "wait 1");
        RewardsListPopup list = new GameObject("Rewards").AddComponent<RewardsListPopup>();
        list.yourPercantageText = new GameObject("Percentage").AddComponent<Text>();

        // The same 12% falls in bracket 3 when the fourth argument is true and in bracket 2 when
        // it is false. At 90% it falls in no bracket (-1). With the third argument false, the text
        // says no duel was played instead of showing a percentage.
        list.SetPercentage(100, 12, true, true);
        Assert.Equal(3, list.index);
        Assert.Equal(Translator.TranslateText("youAreAtTopPercentage") + 12, list.yourPercantageText.text);
        list.SetPercentage(100, 12, true, false);
        Assert.Equal(2, list.index);
        list.SetPercentage(100, 90, true, false);
        Assert.Equal(-1, list.index);
        list.SetPercentage(100, 40, false, false);
        Assert.Equal(Translator.TranslateText("youHaventPlayedDuel"), list.yourPercantageText.text);
    }

    [Fact]
    public void ItemsStringDressesALeaderboardPlayer()
    {
        Rankings(Play.NewPrefs(), "ana", "Ana Lee");
        foreach (string id in new[] { "sword1", "hat2", "bracelet1", "cape2" }) SetupManager.items[id].Equip();
        Dresser dresser = Play.Find<LeaderboardPlayerPopup>().dresser;

        // The equipped items go out as a JSON string and are read back by the leaderboard dresser.
        // The weapon sets the skin, the hat and bracelet are attached under "Items/", and the cape
        // only switches the cloak object on.
        dresser.DressWithJSON(SetupManager.GetItemsJsonString());

        Assert.Equal("sword1", dresser.anim.skeleton.skin);
        Assert.Equal("Items/hat2", dresser.anim.skeleton.attachments["Hat"]);
        Assert.Equal("Items/bracelet1", dresser.anim.skeleton.attachments["Bracer"]);
        Assert.True(dresser.cloak.gameObject.activeSelf);
    }
}
