/*
 * Survival matches are run on prefs files holding chosen saved keys, and simulated time is
 * advanced in small "wait" steps until a condition holds, each polling loop capped by an iteration
 * count. Helpers find the front enemy on a side, wait for one to be marked and tap it dead. Other
 * tests call the managers directly and check scores, saved prefs, popups and generated strings.
 * Without the tutorial keys the match runs the tutorial instead, as the tutorial test shows.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SurvivalTests
{
    /// <summary>
    /// A fragment without braces: Match wraps it in {} and callers append more keys after a comma.
    /// </summary>
    const string TutorialsDone = "\"tutorial1Played\":1,\"tutorial2Played\":1,\"tutorial3Played\":1,\"hasCompensated\":1";

    // A survival match on a prefs file holding these saved values, 2 s after the scene loaded.
    static void Match(string saved)
    {
        string prefs = Play.NewPrefs();
        File.WriteAllText(prefs, "{" + saved + "}");
        Play.Start(prefs, "wait 1", "press MainMenuPanel.SurvivalClicked", "wait 2");
    }

    /// <summary>
    /// Side -1 is the left and 1 the right, matching the taps chosen in Kill.
    /// </summary>
    static Npc Front(int side) { return NpcManager.instance.GetFrontNpc(side); }

    // Waits until a front enemy is marked in range; its side.
    static int WaitForMarked()
    {
        // The Then in the increment clause runs after each check, so the first check costs no
        // wait; 300 steps of 0.03 s allow 9 s of simulated time, and 0 is returned if nothing was
        // marked.
        for (int i = 0; i < 300; i++, Play.Then("wait 0.03"))
            foreach (int side in new[] { -1, 1 })
                if (Front(side) != null && Front(side).marked) return side;
        return 0;
    }

    // Taps that side until its front enemy dies (a brute takes two; a blinker that blinked behind is hit from the other side).
    static void Kill(int side)
    {
        Npc target = Front(side);
        // The loop stops once the front enemy on that side is no longer the same object, with at
        // most three taps; a triggered blinker on side 1 gives -1, so the tap goes left.
        for (int i = 0; i < 3 && Front(side) == target; i++)
            Play.Then((target.isBlinker && target.IsTriggered() ? -side : side) < 0 ? "tap left" : "tap right", "wait 0.3");
        Assert.NotSame(target, Front(side));
    }

    [Fact]
    public void TimedTapKillsAndScoresWhileAnEarlyTapMisses()
    {
        Match(TutorialsDone);
        Assert.True(NpcManager.instance.GetNpcCount() >= 8);

        // With no enemy marked yet, the tap finds nothing to hit: the player is left Recovering
        // and the score stays 0.
        Play.Then("tap right", "wait 0.2");
        Assert.Equal(CharacterController.States.Recovering, CharacterController.player.state);
        Assert.Equal(0, (int)SurvivalManager.instance.score);

        Kill(WaitForMarked());
        Assert.True(SurvivalManager.instance.score > 0);
        Assert.True(SurvivalManager.instance.soulsGained > 0);
        Assert.Equal(SurvivalManager.instance.soulsGained.ToString(), Engine.Find<UnityEngine.UI.Text>().First(t => t.name == "SoulsGained").text);
    }

    [Fact]
    public void DeathSavesAndOpensTheGameOverScreen()
    {
        Match(TutorialsDone + ",\"mastery\":3,\"achievement0-0completed\":0");
        Kill(WaitForMarked());
        // Waits up to 300 × 0.1 s = 30 s of simulated time for the player to die.
        for (int i = 0; i < 300 && CharacterController.player.state != CharacterController.States.Dead; i++) Play.Then("wait 0.1");
        int souls = (int)SurvivalManager.instance.soulsGained;

        // This fails only if the player is still alive while the input object is still active.
        Assert.False(InputManager.instance.gameObject.activeSelf && CharacterController.player.state != CharacterController.States.Dead);
        // The file started with no souls, so the saved value is just this run's gain.
        Assert.Equal(souls, PlayerPrefs.GetInt("souls"));
        // The saved mastery of 3 is expected to have become 2 after this run.
        Assert.Equal(2, PlayerPrefs.GetInt("mastery"));
        Assert.Equal((int)SurvivalManager.instance.score, SetupManager.tempHighScore);
        // The popup is still closed at the moment of death and opens once a further 2.1 s have
        // passed.
        Assert.False(Play.Find<GameOverPopup>().isOpen);

        Play.Then("wait 2.1");
        Assert.True(Play.Find<GameOverPopup>().isOpen);
        Assert.True(Play.Find<GameOverPopup>().playerShowcase.activeSelf);
    }

    [Fact]
    public void DoubleSoulButtonPaysTheRunsSoulsThroughTheRewardedVideo()
    {
        Match(TutorialsDone);
        Kill(WaitForMarked());
        for (int i = 0; i < 300 && !Play.Find<GameOverPopup>().isOpen; i++) Play.Then("wait 0.1");
        int souls = PlayerPrefs.GetInt("souls"), gained = (int)SurvivalManager.instance.soulsGained;

        // The rewarded video pays at once here: with 5 souls saved and 3 gained, 11 are expected.
        Play.Then("press GameOverPopup.DoubleSoulButton");
        Assert.True(GotRewardPopup.instance.isOpen);
        Assert.Equal(gained.ToString(), GotRewardPopup.instance.amountText.text);
        Assert.Equal(souls + 2 * gained, PlayerPrefs.GetInt("souls"));

        // A second press pays nothing more.
        Play.Then("press GameOverPopup.DoubleSoulButton");
        Assert.Equal(souls + 2 * gained, PlayerPrefs.GetInt("souls"));
    }

    [Fact]
    public void HatBlocksAHitWithoutAttackerAndTheBlockFadeTakesItsDuration()
    {
        Match(TutorialsDone);
        CharacterController player = CharacterController.player;
        // A chance of 100 forces the block; GotHit is called directly, so no enemy attacker is
        // involved.
        player.hatBlockChance = 100;
        player.GotHit(1);
        Assert.True(player.blockState);
        Assert.NotEqual(CharacterController.States.Dead, player.state);

        // The block event (0.4 s) fades out and gives the input back.
        Play.Then("wait 0.8");
        Assert.True(InputManager.instance.gameObject.activeSelf);

        // Once faded out, a fade in to half takes the second asked for.
        Play.Then("wait 2");
        FadeManager fade = FadeManager.GetInstance();
        fade.FadeIn(1, 0.5f);
        Play.Then("wait 0.5");
        // Halfway through the one second, alpha should be about half of 0.5, i.e. 0.25; the band
        // allows for frame stepping.
        Assert.InRange(fade.sr.color.a, 0.15f, 0.35f);
    }

    // Posts Second while First is being delivered.
    class Reposter : MonoBehaviour
    {
        /// <summary>
        /// Each First adds 1 and each Second adds 10, so the total shows how often each was
        /// delivered.
        /// </summary>
        public int received;
        void OnFirst(int value) { received++; ObserverCenter.GetInstance().PostMessage("Second", value); }
        void OnSecond(int value) { received += 10; }
    }

    [Fact]
    public void ANotificationPostedWhileDeliveringArrivesOnceInTheNextFrame()
    {
        Play.Start(Play.NewPrefs(), "wait 0.1");
        GameObject receiver = new GameObject("Receiver");
        Reposter reposter = receiver.AddComponent<Reposter>();
        ObserverCenter.GetInstance().AddObserver("First", "OnFirst", receiver);
        ObserverCenter.GetInstance().AddObserver("Second", "OnSecond", receiver);
        ObserverCenter.GetInstance().PostMessage("First", 1);
        Play.Then("wait 0.5");
        // 11 means each arrived exactly once: a doubled Second would give 21 and a lost one 1.
        Assert.Equal(11, reposter.received);
    }

    [Fact]
    public void PauseOpensTheSettingsWithTimeStoppedAndClosingThemResumes()
    {
        Match(TutorialsDone);
        // The first wait lets the pause take hold; Time.time must then stay unchanged through the
        // next second.
        Play.Then("pause", "wait 1");
        float time = Time.time;
        Play.Then("wait 1");
        Assert.True(SurvivalManager.instance.settingsPop.isOpen);
        Assert.Equal(time, Time.time);

        Play.Then("press SettingsMenu.Close", "wait 1");
        Assert.False(SurvivalManager.instance.settingsPop.isOpen);
        Assert.True(Time.time > time);
    }

    [Fact]
    public void StonesDoubleSoulsRaiseScoreAndMoveTheMatchAhead()
    {
        // The three saved keys are set to 1, so each of the three used stones starts at one and
        // reaches 0 after use.
        Match(TutorialsDone + ",\"updatedPackItem0\":1,\"updatedPackItem1\":1,\"updatedPackItem4\":1");
        var survival = SurvivalManager.instance;
        Assert.True(survival.buffBar.isOpen);

        int waves = NpcManager.instance.numberOfWaves;
        Play.Then("press SurvivalManager.StoneUsed 2", "press SurvivalManager.StoneUsed 1", "press SurvivalManager.StoneUsed 0");
        // Using all three stones moves the match ahead by 10 waves in total.
        Assert.Equal(waves + 10, NpcManager.instance.numberOfWaves);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { 0, 1, 4 }.Select(i => SetupManager.data.packItems[i].amount));
        Assert.True(survival.soulStonePop.isOpen && survival.scoreStonePop.isOpen && survival.progressStonePop.isOpen);
        Play.Then("wait 2");
        // Only the soul stone popup is checked to have closed after 2 s.
        Assert.False(survival.soulStonePop.isOpen);

        // From wave 100 on the soul bonus stays at half; variety 13.1 makes a thug worth (13.1 - 1) / 2 + 1 = 7.05.
        NpcManager.instance.SetDifficulty(120);
        for (int i = 0; i < 100 && NpcManager.instance.GetNpcCount() == 0; i++) Play.Then("wait 0.1");
        // A plain enemy that can be hit is picked, so neither the brute's two hits nor the
        // blinker's side switch applies.
        Engine.Find<Npc>().First(n => !n.isBrute && !n.isBlinker && n.CanHit()).LightningStruct();
        Play.Then("wait 0.1");
        // The int casts drop fractions, so only the whole parts of the boosted score and souls are
        // compared.
        Assert.Equal(70, (int)survival.score);
        Assert.Equal(6, (int)survival.soulsGained);
    }

    [Fact]
    public void TutorialStopsTimeUntilTheRightTap()
    {
        Play.Start(Play.NewPrefs(), "wait 1", "press MainMenuPanel.SurvivalClicked", "wait 2");
        // Without the tutorial keys the match holds only two enemies.
        Assert.Equal(2, NpcManager.instance.GetNpcCount());

        for (int i = 0; i < 300 && Time.timeScale != 0; i++) Play.Then("wait 0.03");
        Assert.True(NpcManager.instance.tapRight.activeSelf);
        // A tap on the wrong side leaves time stopped.
        Play.Then("tap left", "wait 0.5");
        Assert.Equal(0f, Time.timeScale);

        Play.Then("tap right", "wait 0.5");
        // The right tap removes one of the two enemies.
        Assert.Equal(1, NpcManager.instance.GetNpcCount());
    }

    [Fact]
    public void MasteryFollowsTheWavesReached()
    {
        Play.Start(Play.NewPrefs(), "wait 0.1");
        SetupManager.mastery = 4;
        // Starting from 4, 6 and 7 waves both set mastery to 3, while 8 sets it to 4 and saves it.
        SetupManager.UpdateMastery(6);
        Assert.Equal(3, (int)SetupManager.mastery);
        SetupManager.UpdateMastery(7);
        Assert.Equal(3, (int)SetupManager.mastery);
        SetupManager.UpdateMastery(8);
        Assert.Equal(4, (int)SetupManager.mastery);
        Assert.Equal(4, PlayerPrefs.GetInt("mastery"));
    }

    [Fact]
    public void WaveStringsHoldTwentySlotsASideWithTheFirstOfEachFiveFilled()
    {
        Match(TutorialsDone);
        foreach (float variety in new[] { 0f, 8f })
        {
            NpcManager.instance.variety = variety;
            string wave = NpcManager.instance.CreateWaveString();
            // 43 characters are 20 slots, the 3-character separator and 20 more.
            Assert.Equal(43, wave.Length);
            Assert.Equal(" | ", wave.Substring(20, 3));
            // Slots are counted outward from the separator: positions 19, 14, 9 and 4 on the left
            // and 23, 28, 33 and 38 on the right.
            Assert.All(new[] { 0, 5, 10, 15 }, i => Assert.NotEqual('0', wave[19 - i]));
            Assert.All(new[] { 0, 5, 10, 15 }, i => Assert.NotEqual('0', wave[23 + i]));
            // Variety 0 allows only the digits 0 and 1, while variety 8 allows digits up to 3.
            Assert.Matches(variety == 0 ? "^[01]{20} \\| [01]{20}$" : "^[0-3]{20} \\| [0-3]{20}$", wave);
        }
    }

    [Fact]
    public void ReviewIsOfferedEveryTenthGameOverUntilPressedAndRewardsComeByTheBracelet()
    {
        Play.Start(Play.NewPrefs(), "wait 0.1");
        // Across 20 calls the first true comes on the tenth (index 9).
        Assert.Equal(new[] { 9 }, Enumerable.Range(0, 20).Where(i => SetupManager.CheckReviewRewardWin()).Take(1));
        SetupManager.PressedReviewButton();
        Assert.DoesNotContain(true, Enumerable.Range(0, 20).Select(i => SetupManager.CheckReviewRewardWin()));

        // Bracelet 0 gives a chance of 5, so 0..4 of 0..99 win: 5 in 100.
        int wins = Enumerable.Range(0, 4000).Count(i => SetupManager.DidWinReward());
        // The expected count is 4000 × 5/100 = 200, and the band 140..260 allows for chance.
        Assert.InRange(wins, 140, 260);
    }

    [Fact]
    public void CombosCycleTheWeaponsHitsAndNeverRepeatAGotHit()
    {
        Match(TutorialsDone);
        var combo = ComboManager.instance;
        // The fist cycles through four hits, and the fifth call wraps back to the first.
        Assert.Equal(new[] { "FistAttack0_0", "FistAttack0_1", "FistAttack0_2", "FistAttack0_3", "FistAttack0_0" }, Enumerable.Range(0, 5).Select(i => combo.GetHitString()));
        Assert.Equal("FistIdle0", combo.GetIdleString());

        var gotHits = Enumerable.Range(0, 6).Select(i => combo.GetGotHitString(true, 1)).ToList();
        Assert.All(gotHits, h => Assert.Matches("^GotHitDown[01]$", h));
        // Consecutive results always differ, so the six calls alternate between GotHitDown0 and
        // GotHitDown1.
        Assert.All(Enumerable.Range(1, 5), i => Assert.NotEqual(gotHits[i - 1], gotHits[i]));
    }
}
