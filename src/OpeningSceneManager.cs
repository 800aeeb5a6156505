/*
 * Activates Google Play Games as the Social platform with default settings, then loads scene 1.
 * Activation comes before any Social sign-in.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class OpeningSceneManager : MonoBehaviour {
   
    // Use this for initialization
    void Start () {
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder ()
			.Build ();
		PlayGamesPlatform.InitializeInstance (config);
		PlayGamesPlatform.Activate ();
		SceneManager.LoadScene (1);
    }
}
