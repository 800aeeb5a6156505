/*
 * Holds a static language code, "en" by default; Start and Update are empty.
 */
using UnityEngine;

public class GlobalSettings : MonoBehaviour
{
       public static string language = "en";


    void Start()
    {
    }

    void Update()
    {
    }
}
