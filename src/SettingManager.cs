/*
 * An empty MonoBehaviour; its Start and Update callbacks do nothing.
 */
using UnityEngine;

public class SettingManager : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
