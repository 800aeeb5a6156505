/*
 * Fades a full-screen overlay in, loads a scene, then fades it out again, as one instance kept
 * across scenes. LoadScene arms the fade and stores the target. Update raises the alpha and loads
 * the scene once it is opaque, saving souls at that point. LoadEnded then fires half a second
 * later and lets Close end the fade.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public static SceneLoader instance = null;

    public bool fading, loadCalled;
	public int sceneNo;
    public CanvasGroup cg;
    public BackgroundPicker bgPicker;
    public Text loadingText;
    public bool loadEnded;
    public PingPongEffect pingPongEffect;

    void Awake()
    {
        // A second copy destroys its parent, so only the first loader and its parent survive scene
        // changes.
        if (instance != null)
        {
            Destroy(transform.parent.gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(transform.parent.gameObject);
        }
    }

	void Update()
	{
		if (fading)
		{
			if(cg.alpha < 1)
			{
				// Unscaled time keeps the fade running even when timeScale is 0; 2.5 per second
				// reaches full opacity in 0.4 seconds.
				cg.alpha += Time.unscaledDeltaTime * 2.5f;
			}
			else if(!loadCalled)
            {
                // loadCalled makes the load, the save and the timer run only once per fade.
                loadCalled = true;
                cg.alpha = 1;
                SceneManager.LoadScene(sceneNo);
                EconomyManager.GetInstance().SaveSouls();
                Invoke("LoadEnded", 0.5f);
            }
		}
		else
		{
			if(cg.alpha > 0)
			{
				cg.alpha -= Time.unscaledDeltaTime * 5f;
			}
		}
    }

    void LoadEnded()
    {
        loadEnded = true;
        Close();
    }

	public void LoadScene(int sceneNo)
	{
        pingPongEffect.enabled = false;
        pingPongEffect.gameObject.transform.localScale = Vector3.one;

        loadEnded = false;
        loadingText.text = Translator.TranslateText("loading");
        SetupManager.doubledSoulAmount = 0;

        // Tests the previous target, because the new index is only stored at the end.
        if (this.sceneNo == 3 || this.sceneNo == 4)
        {
            SetupManager.ChangeBackground();
        }

        Time.timeScale = 1;

        bgPicker.Refresh();

        cg.blocksRaycasts = true;
        cg.interactable = true;
        
		cg.alpha = 0;

		loadCalled = false;

        fading = true;
		
		// Stores the build index one above the argument, e.g. LoadScene(2) loads index 3.
		this.sceneNo = sceneNo + 1;
	}

	public void Close()
	{
        // Does nothing until LoadEnded has run, so an early call cannot cut the fade short.
        if (loadEnded)
        {
            loadEnded = false;
            cg.blocksRaycasts = false;
            cg.interactable = false;

            fading = false;
            loadCalled = false;
            Time.timeScale = 1;
        }
	}
}
