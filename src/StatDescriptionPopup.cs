/*
 * A popup describing one stat, with a character preview whose animation matches it. Open plays a
 * looping animation and hides the hat and weapon for the shock, slowTime and block ids. Any other
 * id keeps the current animation and accessories. Title and description come from keys built from
 * the id. Close always shows the hat and weapon again and returns to the GeneralIdle loop.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StatDescriptionPopup : PopUp
{
    public Dresser dresser;
    public Spine.Unity.SkeletonAnimation anim;
    private String statId;

    public void Open(String statId)
    {
        if (statId == "shock")
        {
            dresser.SetHatVisible(false);
            dresser.SetWeaponVisible(false);

            // Clearing tracks first stops any other animation from playing on top of the new one.
            anim.state.ClearTracks();
            anim.state.SetAnimation(0, "LightningGod", true);
        }
        else if (statId == "slowTime")
        {
            dresser.SetHatVisible(false);
            dresser.SetWeaponVisible(false);

            anim.state.ClearTracks();
            anim.state.SetAnimation(0, "StopTime", true);
        }
        else if (statId == "block")
        {
            dresser.SetHatVisible(false);
            dresser.SetWeaponVisible(false);

            anim.state.ClearTracks();
            anim.state.SetAnimation(0, "Block", true);
        }

        // The id is stored before the base popup opens, then the texts are filled in.
        this.statId = statId;
        base.Open();

        // Keys are the id plus a suffix, e.g. shock gives shockName and shockDescription.
        title.text = Translator.TranslateText(statId + "Name");
        description.text = Translator.TranslateText(statId + "Description");
	}

    public override void Close()
    {
        dresser.SetHatVisible(true);
        dresser.SetWeaponVisible(true);

        anim.state.SetAnimation(0, "GeneralIdle", true);
        base.Close();
    }
}
