/*
 * Fetches leaderboard data for one of four views (normal or duel, period or overall), fills a
 * fixed pool of row items and scrolls the grid to the local player's row. Initialize gathers the
 * rows from the grid's children and sends the first request; ToggleType and ToggleType2 flip one
 * flag and request again. Every request ends in OnLoadComplete, which hides the loading object.
 * SetTexts and SetTimeLeftText relabel the title, toggle buttons and reset note for the current
 * flags. Update wobbles and pulses the player's row until the next load clears it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsPanel : MonoBehaviour
{
    public GameObject gridObject, loadingObject;
    public LeaderboardItem[] leaderboardItems;
    GameObject playerItem;
    public Text titleText, typeButtonText, typeButtonText2;
    public Text dots, textTimeLeft;
    public float yRef;
    public bool isNormal = true;
    public RewardsListPopup dailyRewards;
    public RewardsListPopup weeklyRewards;
    public bool isOverall;
    public GameObject rewardButton;

    private void Start()
    {        
        Initialize();
    }

    void Initialize()
    {
        // The pool holds 99 slots, so the grid may have at most 99 children or the loop below
        // throws.
        leaderboardItems = new LeaderboardItem[99];
        int index = 0;
        foreach (Transform item in gridObject.transform)
        {
            leaderboardItems[index] = item.GetComponent<LeaderboardItem>();
            index++;
        }

        loadingObject.SetActive(true);
        // The data arrives later through the callback; the texts set below already reflect the
        // current flags.
        HttpManager.instance.GetLeaderboardsData(isNormal, isOverall, OnLoadComplete);
        SetTexts();        

        // The grid's starting height is stored once; zero means "not set", so a nonzero Inspector
        // value is kept.
        if (yRef == 0) { yRef = gridObject.transform.localPosition.y; }

        SetTimeLeftText();
    }

    /// <summary>
    /// Switches between normal and duel boards, keeping the overall flag, and reloads.
    /// </summary>
    public void ToggleType()
    {
        loadingObject.SetActive(true);
        isNormal = !isNormal;
        HttpManager.instance.GetLeaderboardsData(isNormal, isOverall, OnLoadComplete);
        SetTexts();
        SetTimeLeftText();
    }

    /// <summary>
    /// Switches between a period board and the overall board, keeping the mode, and reloads.
    /// </summary>
    public void ToggleType2()
    {
        loadingObject.SetActive(true);
        isOverall = !isOverall;
        HttpManager.instance.GetLeaderboardsData(isNormal, isOverall, OnLoadComplete);
        SetTexts();
        SetTimeLeftText();
    }

    /// <summary>
    /// Each toggle button names the view it would switch to. Normal boards use a daily period and
    /// duel boards a weekly one; for example, normal and daily give the title "daily normal", the
    /// mode button "duel" and the period button "overall".
    /// </summary>
    void SetTexts()
    {
        string timeTxt, modeTxt;
        if(isNormal)
        {
            typeButtonText.text = Translator.TranslateText("duel");
            modeTxt = Translator.TranslateText("normal");
            
            if (isOverall)
            {
                timeTxt = Translator.TranslateText("overall");
                typeButtonText2.text = Translator.TranslateText("daily");
            }
            else
            {
                timeTxt = Translator.TranslateText("daily");
                typeButtonText2.text = Translator.TranslateText("overall");
            }
        }
        else
        {
            typeButtonText.text = Translator.TranslateText("normal");
            modeTxt = Translator.TranslateText("duel");

            if (isOverall)
            {
                timeTxt = Translator.TranslateText("overall");
                typeButtonText2.text = Translator.TranslateText("weekly");
            }
            else
            {
                timeTxt = Translator.TranslateText("weekly");
                typeButtonText2.text = Translator.TranslateText("overall");
            }
        }

        titleText.text = timeTxt + " " + modeTxt;
    }

    void Update() {
        SetFetchingText();

        if (playerItem != null)
        {            
            // Rotation swings from -5 to 5 degrees (PingPong over 0..10, minus 5). Scale moves
            // between 0.95 and 1.05; both are driven by Time.time.
            playerItem.transform.rotation = Quaternion.Euler(new Vector3(0, 0, Mathf.PingPong(Time.time * 30, 10) - 5));
            playerItem.transform.localScale = new Vector3(Mathf.PingPong(Time.time * 0.5f, 0.1f) + 0.95f, Mathf.PingPong(Time.time * 0.5f, 0.1f) + 0.95f, 0);
        }
    }

    void SetFetchingText() { dots.text = ToolManager.instance.GetLoadingDots(); }

    void SetTimeLeftText()
    {
        // Overall boards have no reset time and no rewards list, so the rewards button is hidden.
        if (isOverall)
        {
            rewardButton.SetActive(false);
            textTimeLeft.text = string.Empty;
        }
        else
        {
            rewardButton.SetActive(true);

            if (isNormal)
                textTimeLeft.text = string.Format("{0}\n{1}", Translator.TranslateText("dailyReset"), "07:00 UTC");            
            else
                textTimeLeft.text = string.Format("{0}\n{1} {2}", Translator.TranslateText("weeklyReset"), Translator.TranslateText("sunday"), "07:00 UTC");
        }
    }

    void OnLoadComplete(string data)
    {       
        // Clears the old highlight and resets the grid position, so a board without the player
        // shows from the top.
        playerItem = null;
        gridObject.transform.localPosition = new Vector3(0, yRef, 0);
        LeaderboardData[] leaderboardData = JsonConvert.DeserializeObject<LeaderboardData[]>(data);
        int index = 0;
        int playerRank = 0;
        // Stays 1 when the player is not in the data, so the rows are ranked 1st, 2nd and so on.
        int playerRankOffset = 1;

        foreach (LeaderboardItem item in leaderboardItems)
        {
            if (index < leaderboardData.Length)
            {
                // The high score goes into the rank text. The score text stays empty until the
                // ordinal loop below fills it.
                item.Initialize(leaderboardData[index].playerName, leaderboardData[index].dailyHighScore, "");
                item.multiplier.text = leaderboardData[index].multiplier;
                item.duelRanking.text = leaderboardData[index].rating;
                item.gameObject.SetActive(true);
                item.dressString = leaderboardData[index].itemsList;

                if ((ObscuredString)leaderboardData[index].playerId == SetupManager.socialId)
                {
                    playerRank = index;
                    // Converts list index to absolute rank: the player at index 4 with ranking 57
                    // gives an offset of 53, so row 0 shows 53rd.
                    playerRankOffset = leaderboardData[index].ranking - index;
                    playerItem = item.gameObject;
                    gridObject.transform.localPosition = new Vector3(0, yRef + 268 * (index / 3 - 1), 0);

                    if (!isOverall)
                    {
                        // Daily normal rewards always count the player as having played; weekly
                        // duel rewards need playedDuelThisWeek to be 1.
                        if (isNormal)
                            dailyRewards.SetPercentage(leaderboardData[index].totalCount, leaderboardData[index].ranking, true, true);
                        else
                            weeklyRewards.SetPercentage(leaderboardData[index].totalCount, leaderboardData[index].ranking, 1 == leaderboardData[index].playedDuelThisWeek, false);
                    }
                }
            }
            else
            {
                item.gameObject.SetActive(false);
            }

            index++;
        }

        for (int i = 0; i < leaderboardData.Length; i++)
        {
            // Also clears rotation and scale left by the previous player row's animation. Update
            // keeps animating the current player row.
            leaderboardItems[i].score.text = CurrencyTools.Ordinal(i + playerRankOffset);
            leaderboardItems[i].transform.rotation = Quaternion.identity;
            leaderboardItems[i].transform.localScale = new Vector3(1, 1, 1);
        }

        loadingObject.SetActive(false);
    }

    /// <summary>
    /// Returns to the scene at build index 0.
    /// </summary>
    public void BackButtonPresssed() { SceneLoader.instance.LoadScene(0); }

    public void ShowRewardsList()
    {
        // Overall boards have no rewards list, so nothing opens.
        if (!isOverall)
        {
            if (isNormal) { dailyRewards.Open(); }
            else { weeklyRewards.Open(); }
        }
    }

    /// <summary>
    /// Describes each element of the JSON array; Json.NET matches these property names to the
    /// response's keys.
    /// </summary>
    public class LeaderboardData
    {
        public string playerId { get; set; }
        public string playerName { get; set; }
        public string rating { get; set; }
        public string dailyHighScore { get; set; }
        public string itemsList { get; set; }
        public string multiplier { get; set; }
        /// <summary>
        /// Absolute rank, which turns list indices into shown ranks once the player's entry is
        /// found.
        /// </summary>
        public int ranking { get; set; }
        public int totalCount { get; set; }
        public int playedDuelThisWeek { get; set; }
    }
}
