/*
 * Go opens the main menu panel; nothing in this class calls it.
 */
using UnityEngine;

public class StartingSequence : MonoBehaviour
{
    public MenuPanel main;

    void Go()
    {
        main.Open();
    }
}
