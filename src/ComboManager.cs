/*
 * Chooses the names of the Spine animations used for attacks, idles and hit reactions from the
 * equipped weapon's subcategory. Start builds one four-hit combo whose names carry the weapon
 * prefix and whose entries carry a reaction type (0 side, 1 up, 2 down). GetHitString moves
 * through the combo, restarting after the last hit or a pause; GetMovementType and the player
 * branch of GetGotHitString then read the position it left. Reaction names are drawn at random
 * while avoiding the variant used last time.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComboManager : MonoBehaviour {

    private const double comboResetTime = 10;
    public static ComboManager instance;

    private List<List<HitAnimationInfo>> combos;
    public int specialType = -1;

    private int currentComboIndex;
    private int currentHitIndex;
    private double lastHitTime;
    public int[] lastGotHitIndex;
    /// <summary>
    /// Number of variants per reaction type: three Side and two each of Up and Down.
    /// </summary>
    public int[] gotHitTypeCounts = { 3, 2, 2 };

    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start () {
        lastGotHitIndex = new int[3];
        SetupManager.Item equippedWeapon = SetupManager.data.itemCategories[0].equippedItem;

        combos = new List<List<HitAnimationInfo>>();
        List<HitAnimationInfo> combo1 = new List<HitAnimationInfo>();
        combo1.Add(new HitAnimationInfo(GetTypeString(equippedWeapon.subCategory) + "Attack0_0")); //fist
        combo1.Add(new HitAnimationInfo(GetTypeString(equippedWeapon.subCategory) + "Attack0_1"));
        combo1.Add(new HitAnimationInfo(GetTypeString(equippedWeapon.subCategory) + "Attack0_2"));
        combo1.Add(new HitAnimationInfo(GetTypeString(equippedWeapon.subCategory) + "Attack0_3"));

        // Subcategories outside 0 to 4 keep the constructor's default reaction type 0 for every
        // hit.
        switch (equippedWeapon.subCategory)
        {
            case 0:                                                                        //fist
                combo1[0].gotHitType = 0;
                combo1[1].gotHitType = 0;
                combo1[2].gotHitType = 1;
                combo1[3].gotHitType = 2;
                break;
            case 1:                                                                        //dagger
                combo1[0].gotHitType = 1;
                combo1[1].gotHitType = 2;
                combo1[2].gotHitType = 0;
                combo1[3].gotHitType = 2;
                break;
            case 2:                                                                        //sword
                combo1[0].gotHitType = 2;
                combo1[1].gotHitType = 1;
                combo1[2].gotHitType = 1;
                combo1[3].gotHitType = 0;
                break;
            case 3:                                                                        //axe
                combo1[0].gotHitType = 2;
                combo1[1].gotHitType = 1;
                combo1[2].gotHitType = 0;
                combo1[3].gotHitType = 1;
                break;
            case 4:                                                                        //polearm
                combo1[0].gotHitType = 0;
                combo1[1].gotHitType = 0;
                combo1[2].gotHitType = 2;
                combo1[3].gotHitType = 1;
                break;
        }

        AddNewCombo(combo1);
        currentHitIndex = 0;
    }

    public void AddNewCombo(List<HitAnimationInfo> hitList)
    {
        combos.Add(hitList);
    }

    public string GetHitString(string cat = null)
    {
        currentHitIndex++;
        // Position 5 of a four-hit combo, or more than 10 seconds since the last hit, starts over
        // at the first hit.
        if (currentHitIndex >= combos[currentComboIndex].Count + 1 || Time.time - lastHitTime > comboResetTime)
        {
            StartNewCombo();
        }
        lastHitTime = Time.time;
        if (cat == null)
            return combos[currentComboIndex][currentHitIndex - 1].hitString;
        else
            return cat + "Attack0_" + (currentHitIndex - 1);
    }

    public void SetPlayerGotHitString()
    {

    }
    public string GetGotHitString(bool isPlayer = false, int attackerType = 0)
    {
        int type = 0;
        if (isPlayer)
        {
            if(attackerType == 0)
            {
                // For the player the reaction follows the player's own combo position: hits 1 and
                // 2 give Side, 3 Up and 4 Down.
                if (currentHitIndex == 1)
                {
                    type = 0;
                }
                else if (currentHitIndex == 2)
                {
                    type = 0;
                }
                else if (currentHitIndex == 3)
                {
                    type = 1;
                }
                else if (currentHitIndex == 4)
                {
                    type = 2;
                }
            }
            else if(attackerType == 1)
            {
                type = 2;
            }
            else
            {
                type = 0;
            }
        }
        else
        {
            // For an enemy the reaction comes from the current hit, so GetHitString must have run
            // first.
            type = combos[currentComboIndex][currentHitIndex - 1].gotHitType;
        }

        List<int> remainingChoices = new List<int>();
        for (int i = 0; i < gotHitTypeCounts[type]; i++)
        {
            remainingChoices.Add(i);
        }

        // Removing the last index means the same variant never plays twice running; with two
        // variants they alternate. At start the last index is 0, so variant 0 is skipped the first
        // time.
        remainingChoices.Remove(lastGotHitIndex[type]);
        int gotHitIndex = remainingChoices[UnityEngine.Random.Range(0, remainingChoices.Count)];
        lastGotHitIndex[type] = gotHitIndex;
        return "GotHit" + GetGotHitTypeString(type) + gotHitIndex;
    }

    public int GetMovementType()
    {
        // Valid only after GetHitString has moved currentHitIndex to 1 or more.
        return combos[currentComboIndex][currentHitIndex - 1].gotHitType;
    }

    private void StartNewCombo()
    {
        if (combos.Count > 1)
        {
            // The int overload of Random.Range excludes its upper bound, and shifting values at or
            // above the current index always picks a different combo; with one combo the index
            // stays 0.
            int randomCombo = UnityEngine.Random.Range(0, combos.Count - 1);
            if (randomCombo >= currentComboIndex)
                randomCombo++;
            currentComboIndex = randomCombo;
        }
        // Set to 1, not 0, because the caller has already counted this hit.
        currentHitIndex = 1;
    }
    public string GetIdleString()
    {
        return GetTypeString(SetupManager.data.itemCategories[0].equippedItem.subCategory) + "Idle0";
    }
    public static string GetIdleString(string itemId)
    {
        return string.Empty;
    }
    public static string GetIdleString(SetupManager.Item item)
    {
        return GetTypeString(item.subCategory) + "Idle0";
    }
    public static string GetTypeString(int subCategory)
    {
        switch (subCategory)
        {
            case 0:
                return "Fist";
            case 1:
                return "Dagger";
            case 2:
                return "Sword";
            case 3:
                return "Axe";
            case 4:
                return "Polearm";
            default:
                return string.Empty;
        }
    }

    public string GetGotHitTypeString(int typeCode)
    {
        switch (typeCode)
        {
            case 0:
                return "Side";
            case 1:
                return "Up";
            case 2:
                return "Down";
        }
        return null;
    }
}

/// <summary>
/// Pairs an attack animation name with the reaction type it causes, 0 side, 1 up or 2 down.
/// </summary>
public class HitAnimationInfo
{
    public string hitString;
    public int gotHitType;

    public HitAnimationInfo(string hit, int gotHit = 0)
    {
        hitString = hit;
        gotHitType = gotHit;
    }
}
