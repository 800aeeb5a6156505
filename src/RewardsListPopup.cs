/*
 * Shows the player's weekly rank as a top-percentage and picks which reward item to animate.
 * SetPercentage turns a rank and player count into a rounded percentage and maps it to an item
 * index, using different tier limits for normal and non-normal modes. Open resets every item's
 * pose, and Update then wobbles and pulses only the chosen item while the popup is open.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class RewardsListPopup : PopUp
{
    public GameObject[] itemsList;
    public Text yourPercantageText;
    /// <summary>
    /// -1 means no item is highlighted; Update relies on this to skip the animation.
    /// </summary>
    public int index = -1;
    public int percentage = 100;

    public void SetPercentage(int totalNumber, int ranking, bool playedDuelThisWeek, bool isNormal)
    {
        index = -1;
        // In the non-normal mode a player with no duel this week gets only a message, and index
        // stays -1.
        if (!isNormal)
        {
            if (!playedDuelThisWeek)
            {
                yourPercantageText.text = Translator.TranslateText("youHaventPlayedDuel");
                return;
            }

            // Rounds half up, e.g. ranking 7 of 200 gives 3.5 + 0.5, so 4, which falls into index
            // 1.
            percentage = (int)((float)ranking / totalNumber * 100 + 0.5f);

            if (percentage > 100)
            {
                percentage = 100;
            }

            // Limits here are 1, 5, 15, 30, 50 and 80 percent; above 80 the index stays -1 and no
            // item animates.
            if (percentage <= 1)
            {
                index = 0;
            }
            else if (percentage <= 5)
            {
                index = 1;
            }
            else if (percentage <= 15)
            {
                index = 2;
            }
            else if (percentage <= 30)
            {
                index = 3;
            }
            else if (percentage <= 50)
            {
                index = 4;
            }
            else if (percentage <= 80)
            {
                index = 5;
            }

            yourPercantageText.text = Translator.TranslateText("youAreAtTopPercentage") + percentage;
        }
        else
        {
            percentage = (int)((float)ranking / totalNumber * 100 + 0.5f);

            if (percentage > 100)
            {
                percentage = 100;
            }

            // The normal mode uses tighter middle limits of 10 and 20 percent in place of 15 and
            // 30.
            if (percentage <= 1)
            {
                index = 0;
            }
            else if (percentage <= 5)
            {
                index = 1;
            }
            else if (percentage <= 10)
            {
                index = 2;
            }
            else if (percentage <= 20)
            {
                index = 3;
            }
            else if (percentage <= 50)
            {
                index = 4;
            }
            else if (percentage <= 80)
            {
                index = 5;
            }

            yourPercantageText.text = Translator.TranslateText("youAreAtTopPercentage") + percentage;
        }
    }

    public override void Open()
    {
        base.Open();

        // Undoes any wobble left on an item from an earlier opening.
        foreach (GameObject gameObject in itemsList)
        {
            gameObject.transform.rotation = Quaternion.identity;
            gameObject.transform.localScale = new Vector3(1f,1f,1f);
        }
    }
    

    public override void Update()
    {
        base.Update();

        if(isOpen && index != -1)
        {
            // PingPong over 0 to 10 minus 5 swings the item between -5 and +5 degrees.
            itemsList[index].transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, Mathf.PingPong(Time.time * 30f, 10f) - 5f));
            // Scale moves between 0.95 and 1.05 on x and y.
            itemsList[index].transform.localScale = new Vector3(Mathf.PingPong(Time.time * 0.5f, 0.1f) + 0.95f, Mathf.PingPong(Time.time * 0.5f, 0.1f) + 0.95f, 0);
        }
    }
}
