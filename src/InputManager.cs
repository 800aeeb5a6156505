/*
 * Turns touch starts into left or right input messages. Each frame, a touch beginning on the right
 * half posts "OnInput" with 1 and one on the left half posts -1, at most once per side per frame.
 * Screen size is read once, in Awake.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public static InputManager instance =  null;

    private float width;
    private float height;

    public InputManager()
    {

    }

    void Awake()
    {
        instance = this;
        width = Screen.width;
        height = Screen.height;
    }

    // Update is called once per frame
    void Update()
    {
        bool leftSent = false;
        bool rightSent = false;

        foreach (Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
            {
                // A touch starting in the top-right corner ends processing for the frame, so later
                // touches that frame are not posted: on a 1080 by 1920 screen, x above about 831
                // and y above about 1477.
                if(touch.position.x > width/1.3 && touch.position.y > height/1.3)
                {
                    return;
                }

                if (touch.position.x > width/2)
                {
                    if (!rightSent)
                    {
                        rightSent = true;
                        ObserverCenter.GetInstance().PostMessage("OnInput", 1);
                    }
                }
                else
                {
                    if (!leftSent)
                    {
                        leftSent = true;
                        ObserverCenter.GetInstance().PostMessage("OnInput", -1);
                    }
                }
            }
        } 
    }
}
