/*
 * On destroy, unregisters this GameObject from the ObserverCenter under every key.
 */
using UnityEngine;

public class ObserverRemover : MonoBehaviour
{
    void OnDestroy()
    {
        if (ObserverCenter.instance != null)
        {
            ObserverCenter.instance.RemoveObserver(gameObject);
        }
    }
}
