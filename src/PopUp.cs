/*
 * Base popup. Open shows it at once and enables input, while Close only clears isOpen and plays a
 * sound. Update then fades alpha by 4 per unscaled second, about 0.25 s, and only after reaching
 * zero turns input off and deactivates the object, so subclasses that override Update must call
 * the base.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUp : MonoBehaviour {

    public CanvasGroup canvasGroup;
    public bool isOpen;

    public AudioClip openClip;
    public AudioClip closeClip;
    public AudioSource audioSource;

    public Text title;
    public Text description;

    public virtual void Open()
    {
        gameObject.SetActive(true);
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
        isOpen = true;
        if (audioSource != null)
        {
            audioSource.clip = openClip;
            audioSource.Play();
        }
    }


    public virtual void Close()
    {
        if (audioSource != null)
        {
			audioSource.clip = closeClip;
			audioSource.Play();
        }
		isOpen = false;
    }
    public virtual void CloseWithoutSound()
    {
        isOpen = false;
    }
    /// <summary>
    /// Unscaled time keeps the fade working while Time.timeScale is 0.
    /// </summary>
    public virtual void Update()
    {
        if (isOpen == true)
        {
            if (canvasGroup.alpha < 1)
                canvasGroup.alpha += Time.unscaledDeltaTime * 4;
            return;
        }
        else
        {
            if (canvasGroup.alpha > 0)
            {
                canvasGroup.alpha -= Time.unscaledDeltaTime * 4;
                return;
            }
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
            gameObject.SetActive(false);
        }
    }
}
