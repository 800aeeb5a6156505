/*
 * Fades a SpriteRenderer's alpha over time as a small state machine. FadeIn and FadeOut only store
 * the parameters and switch the state, and Update then moves the alpha each frame until it reaches
 * maxAlpha or zero, where it settles in FadedIn or FadedOut. GetInstance builds a persistent
 * object with its own SpriteRenderer when none exists.
 */
using UnityEngine;

public class FadeManager : MonoBehaviour
{
    enum States
    {
        FadingIn,
        FadingOut,
        FadedIn,
        FadedOut
    }

    static FadeManager instance;
    public SpriteRenderer sr;
    States state = States.FadedOut;

    float duration;
    float maxAlpha;

    void Awake()
    {
        // Setting instance here means a FadeManager placed in a scene is the one GetInstance
        // returns.
        instance = this;
    }

    public static FadeManager GetInstance()
    {
        if (instance == null)
        {
            var fadeInObject = new GameObject();
            fadeInObject.name = "FadeManager";
            fadeInObject.transform.position = Vector3.zero;
            DontDestroyOnLoad(fadeInObject);

            instance = fadeInObject.AddComponent<FadeManager>();
            instance.sr = fadeInObject.AddComponent<SpriteRenderer>();
        }
        return instance;
    }

    public void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Update()
    {
        switch(state)
        {
            case States.FadingIn:
                // Each frame adds deltaTime*maxAlpha/duration, so a fade from zero takes duration
                // seconds: duration 2 and maxAlpha 0.8 add 0.008 per 0.02 s frame.
                sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, sr.color.a+Time.deltaTime*maxAlpha/duration);
                if(sr.color.a >= maxAlpha)
                {
                    state = States.FadedIn;
                }
                break;
            case States.FadingOut:
                // The fade-out rate reuses maxAlpha from the latest FadeIn, since FadeOut does not
                // set it.
                sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, sr.color.a-Time.deltaTime*maxAlpha/duration);
                if (sr.color.a <= 0)
                {
                    state = States.FadedOut;
                }
                break;
        }
    }

    public void FadeIn(float duration, float maxAlpha)
    {
        this.duration = duration;
        this.maxAlpha = maxAlpha;
        state = States.FadingIn;
    }

    public void FadeOut(float duration)
    {
        this.duration = duration;
        state = States.FadingOut;
    }
}
