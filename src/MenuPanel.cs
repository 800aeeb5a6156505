/*
 * Panel that plays the Open and Close animator states. Opening waits 0.66 s via Invoke, so isOpen
 * turns true only after that delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPanel : MonoBehaviour {

    public Animator animator;
    public bool isOpen;

    private void Start()
    {

    }

    public virtual void Close()
    {
        isOpen = false;
        animator.Play("Close");
    }
    public virtual void Open()
    {
		Invoke ("DelayedOpen", 0.66f);
    }

	void DelayedOpen() {
		isOpen = true;
		animator.Play("Open");
	}
}
