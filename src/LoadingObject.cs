/*
 * Hides its object 10 seconds after each enable; disabling it sooner cancels the pending call.
 */
using UnityEngine;

public class LoadingObject : MonoBehaviour {

    protected void OnEnable()
    {
        Invoke("Close", 10);
    }

    protected void OnDisable()
    {
        CancelInvoke();
    }

    protected void Close()
    {
        gameObject.SetActive(false);
    }
}
