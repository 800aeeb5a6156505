/*
 * Sends GET requests to the game backend and hands the response text to callbacks. Each public
 * request method builds its URL from a PhpFileList template filled with SetupManager values, then
 * runs MakeHTTPGET as a coroutine. Posts that need no reply pass IgnoreResponse as the callback.
 * The instance is only set in Awake, so the component must be in a scene before instance is used.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using Newtonsoft.Json;

public class HttpManager : MonoBehaviour
{
    // Singleton pattern
    public static HttpManager instance = null;

    public delegate void Callback(string text);

    public HttpManager()
    {
    }

    public class SetupData
    {
        public string time { get; set; }
    }

    /// <summary>
    /// The coroutine waits on the request until it finishes, then calls the callback with the body
    /// on success; on error it only logs, and the callback is not called.
    /// </summary>
    public IEnumerator MakeHTTPGET(string url, Callback callback)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null)
        {
            callback(www.text);
        }
        else
        {
            Debug.Log(www.error);
        }
    }

    //Doesn't get callback
    public void MakeHTTPGET(string url)
    {
        WWW www = new WWW(url);
    }

    void Awake()
    {       
        instance = this;
    }

	void Start ()
    {
    }

    /// <summary>
    /// Reads the "time" field of a JSON reply and stores it as a DateTime in
    /// SetupManager.timeWhenStarted.
    /// </summary>
    void OnSetupComplete(string response)
    {
        SetupData json = JsonConvert.DeserializeObject<SetupData>(response);

        SetupManager.timeWhenStarted = Convert.ToDateTime(json.time);
    }

    /// <summary>
    /// The two flags pick one of four templates: normal and overall gives the normal overall board,
    /// normal alone gives daily, overall alone gives the duel overall board, and neither gives
    /// weekly.
    /// </summary>
    public void GetLeaderboardsData(bool isNormal, bool isOverall, Callback callback)
    {
        string url = string.Empty;
        if(isNormal)
        {
            if (isOverall)
            {
                url = string.Format(PhpFileList.getNormalOverallLeaderboardDataUrl, SetupManager.socialId);
            }
            else
            {
                url = string.Format(PhpFileList.getDailyLeaderboardDataUrl, SetupManager.socialId);
            }
        }
        else
        {
            if (isOverall)
            {
                url = string.Format(PhpFileList.getDuelOverallLeaderboardDataUrl, SetupManager.socialId);
            }
            else
            {
                url = string.Format(PhpFileList.getWeeklyLeaderboardDataUrl, SetupManager.socialId);
            }
        }
        StartCoroutine(MakeHTTPGET(url, callback));
    }

    public void GetStartupData(Callback callback)
    {
        string url = string.Format(PhpFileList.getPlayerDataUrl, SetupManager.socialId);
        StartCoroutine(MakeHTTPGET(url, callback));
    }

    public void SendNewScore(int score)
    {
        // Fills the four placeholders in order: social id, score, mastery and the items JSON
        // string.
        string url = string.Format(PhpFileList.dailyScorePostUrl, SetupManager.socialId, score, SetupManager.mastery, SetupManager.GetItemsJsonString());
        StartCoroutine(MakeHTTPGET(url, IgnoreResponse));
    }

    public void SendDuelWin()
    {
        string url = string.Format(PhpFileList.duelWinPostUrl, SetupManager.socialId, SetupManager.mastery, SetupManager.GetItemsJsonString());
        StartCoroutine(MakeHTTPGET(url, IgnoreResponse));
    }

    public void Authenticate()
    {
        string url = string.Format(PhpFileList.authenticationUrl, SetupManager.socialId, UnityEngine.Social.localUser.userName);
        StartCoroutine(MakeHTTPGET(url, IgnoreResponse));
    }

    /// <summary>
    /// An empty callback for requests whose reply is not used.
    /// </summary>
    public void IgnoreResponse(string response)
    {

    }
}
