/*
 * Loads the game's JSON config, translations and saved player progress into static state once at
 * startup, and offers helpers that change that state and write it back to PlayerPrefs or
 * ObscuredPrefs. Awake keeps a single persistent instance and runs Setup, which must finish before
 * any Item, Pack or Achievement method runs, because those methods reach into the static data tree
 * and rely on the index and category fields that Setup fills in after deserialization. Buying and
 * upgrading items feeds into Achievement.Complete, which records each achievement once and shows
 * it through AchievementManager. Player data arrives as JSON through OnPlayerData, which stores
 * pending reward strings and then lets CheckForRewards show at most one reward popup per call.
 * Duel results, mastery and review prompts are kept in static counters saved under fixed
 * preference keys.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System;

public class SetupManager : MonoBehaviour
{
    /// <summary>
    /// Filled by Setup from the saved "name" preference, with a translated default when none is
    /// stored.
    /// </summary>
    public static ObscuredString playerName = null;
    /// <summary>
    /// A pack entry from the config's packs list. Setup overwrites id with the pack's position in
    /// that list and amount with the saved count, so any values for these two fields in the config
    /// file are replaced.
    /// </summary>
    public class Pack
    {
        public int id;
        public int amount;
        public int price { get; set; }
        public int buffStoneAmount { get; set; }
        public int buffStoneStackAmount { get; set; }
        public int upgradeStoneAmount { get; set; }
        public int upgradeStoneStackAmount { get; set; }
        public int lowMinJade { get; set; }
        public int highMaxJade { get; set; }
        public float highJadeChance { get; set; }
        public bool specialSkin { get; set; }
        public float itemDropChance { get; set; }
        public int capeLength { get; set; }

        /// <summary>
        /// Adds amt with no bounds check and saves the new total under "packAmount" plus id, so
        /// pack 2 is stored as "packAmount2". A negative amt lowers the count.
        /// </summary>
        public void Gain(int amt)
        {
            amount += amt;
            ObscuredPrefs.SetInt("packAmount" + id, amount);
        }

        /// <summary>
        /// Uses up one pack only if at least one is held, and saves the reduced count. At zero or
        /// below it returns false and writes nothing, so callers can rely on the return value to
        /// decide whether to show contents.
        /// </summary>
        public bool Open()
        {
            if (amount > 0)
            {
                amount--;
                ObscuredPrefs.SetInt("packAmount" + id, amount);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A stackable pack reward whose index is set by Setup to its position in packItems; that index
    /// forms the "updatedPackItem" save key.
    /// </summary>
    public class PackItem
    {
        public int index;
        public int amount;
        public string id { get; set; }

        public void Gain(int amt)
        {
            amount += amt;
            ObscuredPrefs.SetInt("updatedPackItem" + index, amount);
        }

        /// <summary>
        /// Subtracts amt and saves the result without a lower bound, so the caller must check
        /// amount first if the stored count should not go negative.
        /// </summary>
        public void Use(int amt)
        {
            amount -= amt;
            ObscuredPrefs.SetInt("updatedPackItem" + index, amount);
        }
    }

    /// <summary>
    /// An item from a category's items list. The JSON properties come from the config, while
    /// categoryId, categoryIndex, maxLevel, purchaseState and level are filled by Setup from the
    /// owning category and the saved preferences.
    /// </summary>
    public class Item
    {
        public int tier { get; set; }
        public int subCategory { get; set; }
        public int coinPrice { get; set; }
        public int jadePrice { get; set; }
        public string id { get; set; }
        public List<int> baseStats { get; set; }
        public List<int> statUpgradeAmounts { get; set; }
        public float reach { get; set; }
        public List<string> wieldSlots { get; set; }
        public List<string> colors { get; set; }
        public float trailLength { get; set; }
        public string trailColor { get; set; }
        public int length { get; set; }
        public bool isSpecial { get; set; }

        public string categoryId;
        public int categoryIndex;

        /// <summary>
        /// A value of 1 means owned and PurchaseState.None (0) means not owned. Buy sets it to 1,
        /// and Setup marks the first item of every category as owned.
        /// </summary>
        public ObscuredInt purchaseState;

        public static class PurchaseState
        {
            public const int None = 0;
        }
        public ObscuredInt level;
        public int maxLevel;

        /// <summary>
        /// Only category 0 maps subCategory 0 to 4 to fixed weapon type labels, and these labels
        /// are not passed through Translator. Every other category, and any other subCategory value
        /// in category 0, returns categoryId.
        /// </summary>
        public string getSubCategory()
        {
            if (categoryIndex == 0)
            {
                if (subCategory == 0)
                {
                    return "Fist Weapon";
                }
                else if (subCategory == 1)
                {
                    return "Dagger";
                }
                else if (subCategory == 2)
                {
                    return "Sword";
                }
                else if (subCategory == 3)
                {
                    return "Axe";
                }
                else if (subCategory == 4)
                {
                    return "Polearm";
                }
            }

            return categoryId;
        }

        /// <summary>
        /// The stat grows linearly with level: base plus (level - 1) times the per-level amount.
        /// For example, a base of 10, an upgrade amount of 3 and level 4 give 10 + 3 * 3 = 19, and
        /// level 1 gives the base alone. statId must be a valid index into both lists.
        /// </summary>
        public int GetStat(int statId)
        {
            if (baseStats != null)
            {
                return baseStats[statId] + (level - 1) * statUpgradeAmounts[statId];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Raises the level only when the item is owned and below maxLevel, then saves it under
        /// "itemLevel" plus categoryId plus id, the key Setup reads back. Repeated achievement
        /// checks are harmless because Complete acts only the first time.
        /// </summary>
        public void Upgrade()
        {
            if (purchaseState == 1 && level < maxLevel)
            {
                level++;
                ObscuredPrefs.SetInt("itemLevel" + categoryId + id, level);

                // The level checks are separate ifs matched on exact values, so each upgrade
                // completes only the milestone for the level just reached. The
                // CheckIfAllUpgradedTo checks look at every item in the category, not just this
                // one.
                if (categoryIndex == 0)
                {
                    data.achievementCategories[2].achievements[1].Complete();

                    if (level == 6)
                    {
                        data.achievementCategories[2].achievements[4].Complete();
                    }
                    if (level == 5)
                    {
                        data.achievementCategories[2].achievements[3].Complete();
                    }
                    if (level == 3)
                    {
                        data.achievementCategories[2].achievements[2].Complete();
                    }
                    if (data.itemCategories[categoryIndex].CheckIfAllUpgradedTo(6))
                    {
                        data.achievementCategories[2].achievements[12].Complete();
                    }
                    if (data.itemCategories[categoryIndex].CheckIfAllUpgradedTo(5))
                    {
                        data.achievementCategories[2].achievements[11].Complete();
                    }
                    if (data.itemCategories[categoryIndex].CheckIfAllUpgradedTo(3))
                    {
                        data.achievementCategories[2].achievements[10].Complete();
                    }
                }
                else if (categoryIndex == 1)
                {
                    data.achievementCategories[3].achievements[0].Complete();

                    if (level == 6)
                    {
                        data.achievementCategories[3].achievements[3].Complete();
                    }
                    if (level == 5)
                    {
                        data.achievementCategories[3].achievements[2].Complete();
                    }
                    if (level == 3)
                    {
                        data.achievementCategories[3].achievements[1].Complete();
                    }
                    if (data.itemCategories[categoryIndex].CheckIfAllUpgradedTo(6))
                    {
                        data.achievementCategories[3].achievements[5].Complete();
                    }
                }
                else if (categoryIndex == 2)
                {
                    data.achievementCategories[4].achievements[0].Complete();

                    if (level == 6)
                    {
                        data.achievementCategories[4].achievements[3].Complete();
                    }
                    if (level == 5)
                    {
                        data.achievementCategories[4].achievements[2].Complete();
                    }
                    if (level == 3)
                    {
                        data.achievementCategories[4].achievements[1].Complete();
                    }
                    if (data.itemCategories[categoryIndex].CheckIfAllUpgradedTo(6))
                    {
                        data.achievementCategories[4].achievements[5].Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Only records ownership in memory and in "itemPurchaseState" plus categoryId plus id;
        /// prices are not read or charged here. The category index then selects which purchase
        /// achievements to check.
        /// </summary>
        public void Buy()
        {
            purchaseState = 1;
            ObscuredPrefs.SetInt("itemPurchaseState" + categoryId + id, 1);

            if (categoryIndex == 0)
            {
                data.achievementCategories[2].achievements[0].Complete();

                if (tier == 3)
                {
                    data.achievementCategories[2].achievements[6].Complete();
                }

                if (tier == 2)
                {
                    data.achievementCategories[2].achievements[5].Complete();
                }

                // CheckIfBoughtAllOfTier takes a 1-based tier number and converts it to a list
                // index itself.
                if (data.itemCategories[categoryIndex].CheckIfBoughtAllOfTier(3))
                {
                    data.achievementCategories[2].achievements[9].Complete();
                }

                if (data.itemCategories[categoryIndex].CheckIfBoughtAllOfTier(2))
                {
                    data.achievementCategories[2].achievements[8].Complete();
                }

                if (data.itemCategories[categoryIndex].CheckIfBoughtAllOfTier(1))
                {
                    data.achievementCategories[2].achievements[7].Complete();
                }
            }
            else if (categoryIndex == 1)
            {
                data.achievementCategories[3].achievements[0].Complete();

                if (data.itemCategories[categoryIndex].CheckIfBoughtAll())
                {
                    data.achievementCategories[3].achievements[4].Complete();
                }
            }
            else if (categoryIndex == 2)
            {
                data.achievementCategories[4].achievements[0].Complete();

                if (data.itemCategories[categoryIndex].CheckIfBoughtAll())
                {
                    data.achievementCategories[4].achievements[4].Complete();
                }
            }
            else if (categoryIndex == 3)
            {
                //animal achievements
                if (data.itemCategories[categoryIndex].CheckIfBoughtAll())
                {
                    data.achievementCategories[5].achievements[2].Complete();
                }
                else if (data.itemCategories[categoryIndex].GetBoughtItemsCount() >= 10)
                {
                    data.achievementCategories[5].achievements[1].Complete();
                }
                else if (data.itemCategories[categoryIndex].GetBoughtItemsCount() >= 5)
                {
                    data.achievementCategories[5].achievements[0].Complete();
                }
            }
            else if (categoryIndex == 5)
            {
                data.achievementCategories[5].achievements[3].Complete();

                if (data.itemCategories[categoryIndex].CheckIfBoughtAll())
                {
                    data.achievementCategories[5].achievements[4].Complete();
                }
            }
        }

        /// <summary>
        /// Updates both the id and the reference on the owning category so the two stay in step,
        /// and saves the id under "equipped" plus categoryId. Ownership is not checked here.
        /// </summary>
        public void Equip()
        {
            SetupManager.data.itemCategories[categoryIndex].equippedItemId = id;
            SetupManager.data.itemCategories[categoryIndex].equippedItem = this;
            ObscuredPrefs.SetString("equipped" + categoryId, id);
        }

        /// <summary>
        /// Clears the lock that GetLockedTier picks for this item's subCategory, both in the
        /// in-memory array and under the same "categoryTierLock" key (categoryId, subCategory, a
        /// dash, tier index) that Setup reads.
        /// </summary>
        public void UnlockTier()
        {
            int index = GetLockedTier();
            SetupManager.data.itemCategories[categoryIndex].categoryTierLocks[subCategory, index] = false;
            ObscuredPrefs.SetBool("categoryTierLock" + categoryId + subCategory + "-" + index, false);
        }

        /// <summary>
        /// tier is 1-based while lock indexes are 0-based, so a tier 1 item starts scanning at lock
        /// index 1, the tier above it. The scan stops before index 3 and returns the first tier
        /// still locked. If none is locked it returns 0, an index Setup never locks, so unlocking
        /// it changes nothing.
        /// </summary>
        public int GetLockedTier()
        {
            for (int i = tier; i < 3; i++)
            {
                if (SetupManager.data.itemCategories[categoryIndex].categoryTierLocks[subCategory, i])
                {
                    return i;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// A category from the config. itemsByName, tier, categoryTierLocks, equippedItemId and
    /// equippedItem are built by Setup rather than read from JSON.
    /// </summary>
    public class ItemCategory
    {
        public string id { get; set; }
        public List<string> stats { get; set; }
        public int numberOfTiers { get; set; }
        public int numberOfSubCategories { get; set; }
        public List<Item> items { get; set; }
        public Dictionary<string, Item> itemsByName;
        public List<List<Item>> tier;
        public int maxLevel { get; set; }
        public bool[,] categoryTierLocks;
        public ObscuredString equippedItemId;
        public Item equippedItem;

        /// <summary>
        /// Counts only items whose purchaseState is exactly 1.
        /// </summary>
        public int GetBoughtItemsCount()
        {
            int count = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].purchaseState == 1)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Any nonzero purchaseState counts as bought. An empty item list returns true.
        /// </summary>
        public bool CheckIfBoughtAll()
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].purchaseState == Item.PurchaseState.None)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts the 1-based tier to a 0-based bucket index, so tier 3 checks tier[2]. An empty
        /// bucket returns true.
        /// </summary>
        public bool CheckIfBoughtAllOfTier(int t)
        {
            t--;

            for (int i = 0; i < tier[t].Count; i++)
            {
                if (tier[t][i].purchaseState == Item.PurchaseState.None)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares each item's level with amt, so CheckIfAllUpgradedTo(5) is also true when every
        /// item is at 6. An empty list returns true.
        /// </summary>
        public bool CheckIfAllUpgradedTo(int amt)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].level < amt)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// An in-app purchase entry. Setup indexes these by id in iapsById, so ids must be unique or
    /// Dictionary.Add throws.
    /// </summary>
    public class Iaps
    {
        public string id { get; set; }
        public int discountAmount { get; set; }
        public bool isActive { get; set; }
        public int jadeAmount { get; set; }
    }

    /// <summary>
    /// Setup fills categoryIndex and index with the achievement's position and loads achieved from
    /// the saved preferences.
    /// </summary>
    public class Achievement
    {
        public string id { get; set; }
        public int amount { get; set; }
        public int rewardType { get; set; }
        public int rewardIndex { get; set; }
        public int rewardAmount { get; set; }

        public int categoryIndex;
        public int index;
        public bool achieved;

        /// <summary>
        /// Acts only on the first call: it sets achieved, saves it under "achievement" plus
        /// category index, a dash, index and "completed" (for example category 6, index 0 gives
        /// "achievement6-0completed"), and shows the popup. Later calls do nothing, which is why
        /// callers can call it again freely.
        /// </summary>
        public void Complete()
        {
            if (!achieved)
            {
                achieved = true;
                ObscuredPrefs.SetBool("achievement" + categoryIndex + "-" + index + "completed", true);

                // Achievements in categories 0 and 1 share one translated description per
                // category, with the achievement's amount filled into its {0} placeholder. All
                // other categories use a separate description key for each achievement.
                if (categoryIndex < 2)
                {
                    AchievementManager.instance.ShowAchievement(Translator.TranslateText("achievement" + data.achievementCategories[categoryIndex].id + id + "Title"), string.Format(Translator.TranslateText("achievement" + data.achievementCategories[categoryIndex].id + "Description"), amount.ToString()));
                }
                else
                {
                    AchievementManager.instance.ShowAchievement(Translator.TranslateText("achievement" + data.achievementCategories[categoryIndex].id + id + "Title"), Translator.TranslateText("achievement" + data.achievementCategories[categoryIndex].id + id + "Description"));
                }
            }
        }
    }

    public class AchievementCategory
    {
        public string id { get; set; }
        public List<Achievement> achievements { get; set; }
    }

    /// <summary>
    /// Shape of the Data/Config JSON resource. version and force are deserialized but not read
    /// anywhere in this class.
    /// </summary>
    public class ConfigRoot
    {
        public int version { get; set; }
        public bool force { get; set; }
        public List<Pack> packs { get; set; }
        public List<PackItem> packItems { get; set; }
        public List<ItemCategory> itemCategories { get; set; }
        public List<AchievementCategory> achievementCategories { get; set; }
        public List<Iaps> iaps { get; set; }
        public int duelWinMinJade { get; set; }
        public int duelDrawMinJade { get; set; }
        public int duelWinMaxJade { get; set; }
        public int duelDrawMaxJade { get; set; }
    }

    private string configString;
    public static ConfigRoot data;
    public static Dictionary<string, string> languageData;
    public static DateTime timeWhenStarted;
    public static ObscuredInt rating;
    public static Dictionary<string, Iaps> iapsById;

    /// <summary>
    /// A non-null data means an earlier instance has already run Setup, so any later copy destroys
    /// itself. Setup therefore runs once, and the surviving object is kept across scene loads.
    /// </summary>
    private void Awake()
    {
        if (data != null)
        {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        Setup();
    }

    /// <summary>
    /// Players who have already played tutorial 1 and have no hasCompensated flag get a one-time
    /// reward popup. Players who have not played it only get the flag set, so they never receive
    /// this popup. The flag is saved before the popup opens, so it is not offered twice.
    /// </summary>
    private void Start()
    {
        if (tutorial1Played)
        {
            bool hasCompensated = ObscuredPrefs.GetBool("hasCompensated", false);

            if (!hasCompensated)
            {
                ObscuredPrefs.SetBool("hasCompensated", true);
                GotRewardPopup.instance.SetReward(false, 999, 0);
                GotRewardPopup.instance.Open();
            }
        }
        else
        {
            ObscuredPrefs.SetBool("hasCompensated", true);
        }

        TNCPManager.Start();
    }

    /// <summary>
    /// Flips the setting and saves it as 1 or 0. Setup reads it back with a default of 1, so new
    /// players start with the setting on.
    /// </summary>
    public static void ToggleBlood()
    {
        isBloodRed = !isBloodRed;
        if (isBloodRed)
        {
            PlayerPrefs.SetInt("bloodRed", 1);
        }
        else
        {
            PlayerPrefs.SetInt("bloodRed", 0);
        }
    }

    /// <summary>
    /// Same flip-and-save pattern as ToggleBlood, under "rangeMarkers", also defaulting to on.
    /// </summary>
    public static void ToggleRangeMarkers()
    {
        isRangeMarkersOn = !isRangeMarkersOn;
        if (isRangeMarkersOn)
        {
            PlayerPrefs.SetInt("rangeMarkers", 1);
        }
        else
        {
            PlayerPrefs.SetInt("rangeMarkers", 0);
        }
    }

    /// <summary>
    /// Parses a JSON player record. The local data shadows the static config field. Null or empty
    /// reward and duelIp strings leave the previous values untouched, so a record without a reward
    /// does not clear one that is still pending. Rewards are checked before the score and rating
    /// are copied. rating is changed only in memory; SaveRating must be called to store it.
    /// </summary>
    public static void OnPlayerData(string pData)
    {
        PlayerData data = JsonConvert.DeserializeObject<PlayerData>(pData);
        if (data.dailyReward != null && data.dailyReward != string.Empty)
        {
            dailyRewardString = data.dailyReward;
        }
        if (data.weeklyReward != null && data.weeklyReward != string.Empty)
        {
            weeklyRewardString = data.weeklyReward;
        }
        if (data.duelIp != null && data.duelIp != string.Empty)
        {
            duelIp = data.duelIp;
        }

        CheckForRewards();

        dailyHighScore = data.dailyHighScore;
        rating = data.rating;
    }

    public class PlayerData
    {
        public int dailyHighScore { get; set; }
        public string dailyReward { get; set; }
        public string weeklyReward { get; set; }
        public int rating { get; set; }
        public string duelIp { get; set; }
    }

    /// <summary>
    /// Fixed prices for tiers 1 to 4. Any other tier returns -1, which callers must treat as
    /// invalid rather than as a price.
    /// </summary>
    public static int GetLinearWeaponTierSoulPrice(int tier)
    {
        switch (tier)
        {
            case 1:
                return 1000;
            case 2:
                return 50000;
            case 3:
                return 250000;
            case 4:
                return 1250000;
        }

        return -1;
    }

    /// <summary>
    /// Level 1 and level 2 have their own prices, and every other level uses the third one. For
    /// example, tier 2 level 2 gives 50000, and tier 2 level 7 gives 75000. Tiers outside 1 to 4
    /// return -1.
    /// </summary>
    public static int GetLinearWeaponUpgradeSoulPrice(int tier, int level)
    {
        if (tier == 1)
        {
            if (level == 1)
            {
                return 5000;
            }
            else if (level == 2)
            {
                return 10000;
            }
            else
            {
                return 15000;
            }
        }
        else if (tier == 2)
        {
            if (level == 1)
            {
                return 25000;
            }
            else if (level == 2)
            {
                return 50000;
            }
            else
            {
                return 75000;
            }
        }
        else if (tier == 3)
        {
            if (level == 1)
            {
                return 150000;
            }
            else if (level == 2)
            {
                return 200000;
            }
            else
            {
                return 250000;
            }
        }
        else if (tier == 4)
        {
            if (level == 1)
            {
                return 1000000;
            }
            else if (level == 2)
            {
                return 1250000;
            }
            else
            {
                return 1500000;
            }
        }

        return -1;
    }

    /// <summary>
    /// Shows at most one popup per call, in priority order: review reward, then weekly, then daily.
    /// Anything not shown stays pending for the next call. Reward strings have the form
    /// "type;amount", so "2;500" gives type 2 and amount 500, and int.Parse throws if either part
    /// is not a number. Each reward is cleared once it is shown.
    /// </summary>
    public static void CheckForRewards()
    {
        if (SetupManager.reviewState == 1)
        {
            // Moving from state 1 to 2 makes the review reward a one-time grant, and
            // PressedReviewButton is what sets state 1.
            reviewState = 2;
            PlayerPrefs.SetInt("reviewState", 2);
            GotRewardPopup.instance.SetReward(false, 100, 1);
            GotRewardPopup.instance.Open();
        }
        else if (weeklyRewardString != null && weeklyRewardString != string.Empty)
        {

            string[] splitString = weeklyRewardString.Split(new char[] { ';' });
            int rewardType = int.Parse(splitString[0]);
            int rewardAmount = int.Parse(splitString[1]);

            GotRewardPopup.instance.SetReward(false, rewardType, rewardAmount);
            GotRewardPopup.instance.Open();

            weeklyRewardString = null;
        }
        else if (dailyRewardString != null && dailyRewardString != string.Empty)
        {
            string[] splitString = dailyRewardString.Split(new char[] { ';' });
            int rewardType = int.Parse(splitString[0]);
            int rewardAmount = int.Parse(splitString[1]);

            GotRewardPopup.instance.SetReward(true, rewardType, rewardAmount);
            GotRewardPopup.instance.Open();

            dailyRewardString = null;
        }

    }

    /// <summary>
    /// Loaded from PlayerPrefs in Setup, where 1 means played. Start relies on tutorial1Played
    /// already being set, since Awake runs Setup before Start.
    /// </summary>
    public static bool tutorial1Played = false;
    public static bool tutorial2Played = false;
    public static bool tutorial3Played = false;
    /// <summary>
    /// Order matters here: translations are loaded first, and each category's items must be given
    /// their category fields and buckets before locks and the equipped item are resolved.
    /// </summary>
    private void Setup()
    {
        // The SystemLanguage enum name (for example "English") is used directly as the resource
        // file name. Any failure, such as no matching file, falls back to English.
        string language = Application.systemLanguage.ToString();
        try
        {
            languageData = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Data/Translations/" + language).text);
            // Rebuilt with an ordinal ignore-case comparer, so key lookups ignore letter case.
            languageData = new Dictionary<string, string>(languageData, StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            Debug.Log("Failed on primary language");
            languageData = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Data/Translations/English").text);
            languageData = new Dictionary<string, string>(languageData, StringComparer.OrdinalIgnoreCase);
        }

        // The show counter matters only while no review has been requested, so it is loaded only
        // in state 0.
        reviewState = PlayerPrefs.GetInt("reviewState", 0);
        if (reviewState == 0)
        {
            reviewShowCount = PlayerPrefs.GetInt("reviewShowCount", 0);
        }

        socialId = ObscuredPrefs.GetString("socialId", null);
        duelWinCount = PlayerPrefs.GetInt("duelWinCount", 0);
        consecutiveDuelWins = PlayerPrefs.GetInt("consecutiveDuelWins", 0);
        consecutiveDuelLosses = PlayerPrefs.GetInt("consecutiveDuelLosses", 0);

        tutorial1Played = PlayerPrefs.GetInt("tutorial1Played", 0) == 1;
        tutorial2Played = PlayerPrefs.GetInt("tutorial2Played", 0) == 1;
        tutorial3Played = PlayerPrefs.GetInt("tutorial3Played", 0) == 1;
        tutorial2ReplayState = PlayerPrefs.GetInt("tutorial2ReplayState", 0);
        tutorial3ReplayState = PlayerPrefs.GetInt("tutorial3ReplayState", 0);

        isBloodRed = PlayerPrefs.GetInt("bloodRed", 1) == 1;
        isRangeMarkersOn = PlayerPrefs.GetInt("rangeMarkers", 1) == 1;

        mastery = ObscuredPrefs.GetInt("mastery", 0);

        // Integer Random.Range excludes its upper bound, so this picks 0, 1 or 2, the same range
        // ChangeBackground cycles through.
        backgroundId = UnityEngine.Random.Range(0, 3);

        // A single lookup of every item across all categories, keyed by item id, so ids must be
        // unique across categories or the Add below throws.
        items = new Dictionary<string, Item>();

        playerName = ObscuredPrefs.GetString("name", Translator.TranslateText("namelessWarrior"));

        rating = ObscuredPrefs.GetInt("rating", 1000);

        configString = Resources.Load<TextAsset>("Data/Config").text;
        data = JsonConvert.DeserializeObject<ConfigRoot>(configString);
        for (int i = 0; i < data.itemCategories.Count; i++)
        {
            // The array starts all false. The loop further down loads only tier indexes 1 and up,
            // defaulting to locked, so tier index 0 of every subcategory is always unlocked.
            data.itemCategories[i].categoryTierLocks = new bool[data.itemCategories[i].numberOfSubCategories, data.itemCategories[i].numberOfTiers]; // All false
            data.itemCategories[i].itemsByName = new Dictionary<string, Item>();
            data.itemCategories[i].tier = new List<List<Item>>();

            // Seven buckets are created whatever numberOfTiers says, so an item's 1-based tier
            // must be between 1 and 7 to land in bucket tier - 1.
            int numOfTiers = 7;
            for (int j = 0; j < numOfTiers; j++)
            {
                data.itemCategories[i].tier.Add(new List<Item>());
            }

            for (int j = 0; j < data.itemCategories[i].items.Count; j++)
            {
                data.itemCategories[i].items[j].categoryId = data.itemCategories[i].id;
                data.itemCategories[i].items[j].categoryIndex = i;
                data.itemCategories[i].items[j].maxLevel = data.itemCategories[i].maxLevel;

                // The first item of each category is owned from the start, whatever the saved
                // preferences say.
                if (j == 0)
                {
                    data.itemCategories[i].items[j].purchaseState = 1;
                }
                else
                {
                    data.itemCategories[i].items[j].purchaseState = ObscuredPrefs.GetInt("itemPurchaseState" + data.itemCategories[i].id + data.itemCategories[i].items[j].id, 0);
                }

                // Saved level, defaulting to 1, the level at which GetStat returns the base stats.
                data.itemCategories[i].items[j].level = ObscuredPrefs.GetInt("itemLevel" + data.itemCategories[i].id + data.itemCategories[i].items[j].id, 1);

                data.itemCategories[i].tier[data.itemCategories[i].items[j].tier - 1].Add(data.itemCategories[i].items[j]);

                items.Add(data.itemCategories[i].items[j].id, data.itemCategories[i].items[j]);

                Item item = data.itemCategories[i].items[j];
                data.itemCategories[i].itemsByName.Add(item.id, item);
            }

            ItemCategory category = data.itemCategories[i];
            for (int j = 0; j < category.numberOfSubCategories; j++)
            {
                for (int k = 1; k < category.numberOfTiers; k++)
                {
                    category.categoryTierLocks[j, k] = ObscuredPrefs.GetBool("categoryTierLock" + category.id + j + "-" + k, true);
                }
            }

            // Defaults to the category's first item. If the saved id matches no item in the list,
            // the loop below never sets equippedItem, so it stays null.
            data.itemCategories[i].equippedItemId = ObscuredPrefs.GetString("equipped" + data.itemCategories[i].id, data.itemCategories[i].items[0].id);

            for (int j = 0; j < data.itemCategories[i].items.Count; j++)
            {
                if ((ObscuredString)data.itemCategories[i].items[j].id == data.itemCategories[i].equippedItemId)
                {
                    data.itemCategories[i].equippedItem = data.itemCategories[i].items[j];

                    break;
                }
            }
        }

        // Gives each achievement its position so Complete can build its save key, then restores
        // the saved achieved flag.
        for (int i = 0; i < data.achievementCategories.Count; i++)
        {
            for (int j = 0; j < data.achievementCategories[i].achievements.Count; j++)
            {
                data.achievementCategories[i].achievements[j].index = j;
                data.achievementCategories[i].achievements[j].categoryIndex = i;
                data.achievementCategories[i].achievements[j].achieved = ObscuredPrefs.GetBool("achievement" + i + "-" + j + "completed", false);
            }
        }

        // Pack ids are their list positions, which is the same number used in the "packAmount"
        // keys by Gain and Open.
        for (int i = 0; i < data.packs.Count; i++)
        {
            data.packs[i].id = i;
            data.packs[i].amount = ObscuredPrefs.GetInt("packAmount" + i, 0);
        }

        for (int i = 0; i < data.packItems.Count; i++)
        {
            data.packItems[i].index = i;
            data.packItems[i].amount = ObscuredPrefs.GetInt("updatedPackItem" + i, 0);
        }

        // Dictionary.Add throws on a duplicate IAP id.
        iapsById = new Dictionary<string, Iaps>();
        for (int i = 0; i < data.iaps.Count; i++)
        {
            iapsById.Add(data.iaps[i].id, data.iaps[i]);
        }
    }

    /// <summary>
    /// A result of 1 is a win, -1 is a loss and any other value counts as a draw. Draws and losses
    /// reset the win streak, and wins and draws reset the loss streak.
    /// </summary>
    public static void DuelResult(int result)
    {
        if (result == 1)
        {
            data.achievementCategories[6].achievements[0].Complete();

            // Wins are counted one at a time, so the else-if chain reaches each threshold on its
            // own win. For example, the 25th win completes index 3, and indexes 1 and 2 were
            // completed on the 5th and 10th wins.
            duelWinCount++;

            // Check duel win count
            if (duelWinCount >= 100)
            {
                data.achievementCategories[6].achievements[5].Complete();
            }
            else if (duelWinCount >= 50)
            {
                data.achievementCategories[6].achievements[4].Complete();
            }
            else if (duelWinCount >= 25)
            {
                data.achievementCategories[6].achievements[3].Complete();
            }
            else if (duelWinCount >= 10)
            {
                data.achievementCategories[6].achievements[2].Complete();
            }
            else if (duelWinCount >= 5)
            {
                data.achievementCategories[6].achievements[1].Complete();
            }

            // Checked before consecutiveDuelLosses is reset further down, so a win that ends a run
            // of three or more losses completes this achievement.
            if (consecutiveDuelLosses >= 3)
            {
                data.achievementCategories[6].achievements[6].Complete();
            }

            // Then update consecutive win count
            consecutiveDuelWins++;

            if (consecutiveDuelWins >= 10)
            {
                data.achievementCategories[6].achievements[9].Complete();
            }
            else if (consecutiveDuelWins >= 5)
            {
                data.achievementCategories[6].achievements[8].Complete();
            }
            else if (consecutiveDuelWins >= 3)
            {
                data.achievementCategories[6].achievements[7].Complete();
            }

            // The loss streak is cleared only after the check above, and all three counters are
            // then saved together.
            consecutiveDuelLosses = 0;
            PlayerPrefs.SetInt("duelWinCount", duelWinCount);
            PlayerPrefs.SetInt("consecutiveDuelWins", consecutiveDuelWins);
            PlayerPrefs.SetInt("consecutiveDuelLosses", consecutiveDuelLosses);
        }
        else if (result == -1)
        {
            consecutiveDuelWins = 0;
            consecutiveDuelLosses++;

            PlayerPrefs.SetInt("consecutiveDuelWins", consecutiveDuelWins);
            PlayerPrefs.SetInt("consecutiveDuelLosses", consecutiveDuelLosses);
        }
        else // Draw
        {
            consecutiveDuelWins = 0;
            consecutiveDuelLosses = 0;

            PlayerPrefs.SetInt("consecutiveDuelWins", consecutiveDuelWins);
            PlayerPrefs.SetInt("consecutiveDuelLosses", consecutiveDuelLosses);
        }
    }

    public static ObscuredInt mastery;
    /// <summary>
    /// Compares the last level reached minus one with the current mastery. For example, at mastery
    /// 4, a lastLevel of 6 gives 5, which is below 6, so mastery drops to 3. A lastLevel of 10
    /// gives 9, which is above 8, so mastery rises to 5. Values from 7 to 9 leave it at 4. Mastery
    /// changes by at most one per call and is saved only when it changes.
    /// </summary>
    public static void UpdateMastery(int lastLevel)
    {
        int newMastery = (int)mastery;
        if (lastLevel - 1 < (int)mastery * 1.5f)
        { // If player was lower than mastery 1.5 times last time, then we lower
            newMastery -= 1;
        }
        else if (lastLevel - 1 > (int)mastery * 2)
        { // If player was higher than mastery 2 times last time, then we increase 
            newMastery += 1;
        }

        if (newMastery != (int)mastery)
        {
            mastery = newMastery;
            ObscuredPrefs.SetInt("mastery", mastery);
        }
    }

    /// <summary>
    /// Cycles through 0, 1 and 2 and then wraps back to 0.
    /// </summary>
    public static void ChangeBackground()
    {
        backgroundId++;
        if (backgroundId > 2)
        {
            backgroundId = 0;
        }
    }

    public static int backgroundId;

    public static bool isBloodRed;
    public static bool isRangeMarkersOn;
    public static int tutorial2ReplayState;
    public static int tutorial3ReplayState;
    public static Dictionary<string, Item> items;
    public static int tempHighScore;
    public static int dailyHighScore;
    public static ObscuredString socialId = null;
    public static TimeSpan timeDiff;
    public static string dailyRewardString;
    public static string weeklyRewardString;

    /// <summary>
    /// Stores the in-memory rating, which OnPlayerData updates without saving.
    /// </summary>
    public static void SaveRating()
    {
        ObscuredPrefs.SetInt("rating", rating);
    }

    /// <summary>
    /// The win chance is 5 percent plus stat 0 of the equipped item in category 2. Random.Range(0,
    /// 100) returns 0 to 99, so a stat of 10 gives a chance of 15, meaning 15 of the 100 values
    /// win. That category's equippedItem must not be null.
    /// </summary>
    public static bool DidWinReward()
    {
        Item shield = data.itemCategories[2].equippedItem;
        int chance = 5 + shield.GetStat(0);

        if (UnityEngine.Random.Range(0, 100) < chance)
        {
            return true;
        }

        return false;
    }

    public static void UpdateSocialId(string id)
    {
        socialId = id;
        ObscuredPrefs.SetString("socialId", socialId);
    }
    public static int duelWinCount;
    public static int consecutiveDuelWins;
    public static int consecutiveDuelLosses;
    public static int lastScore;
    public static int lastEnemyKilled;

    /// <summary>
    /// Builds a semicolon-separated string: first the level of the equipped category 0 item, then
    /// one value for each of the first five categories, in the dictionary's enumeration order. For
    /// example, level 3 with items a, b and c and cape and skin ids d and e gives "3;a;b;c;d;e".
    /// Each key must be unique, or Add throws.
    /// </summary>
    public static string GetItemsJsonString()
    {
        string itemsStr = string.Empty;

        itemsStr += data.itemCategories[0].equippedItem.level;

        Dictionary<string, string> itDict = new Dictionary<string, string>();
        for (int i = 0; i < 5; i++)
        {
            Item item = data.itemCategories[i].equippedItem;
            if (i < 3)
            {
                // For the first three categories the key is the item's first wield slot, with its
                // id as the value. An item with no wield slots is keyed by its category id with an
                // empty value. wieldSlots must not be null.
                if (item.wieldSlots.Count > 0)
                {
                    itDict.Add(item.wieldSlots[0], item.id);
                }
                else
                {
                    itDict.Add(item.categoryId, string.Empty);
                }
            }
            else if (i == 3)
            {
                itDict.Add("cape", data.itemCategories[i].equippedItemId);
            }
            else if (i == 4)
            {
                itDict.Add("skin", data.itemCategories[i].equippedItemId);
            }
        }

        foreach (KeyValuePair<string, string> kp in itDict)
        {
            itemsStr += ";";
            itemsStr += kp.Value;
        }

        return itemsStr;
    }

    public static int reviewState = 0;
    public static int reviewShowCount = 0;

    /// <summary>
    /// State 1 marks a review reward as pending, and CheckForRewards grants it and moves the state
    /// to 2.
    /// </summary>
    public static void PressedReviewButton()
    {
        reviewState = 1;
        PlayerPrefs.SetInt("reviewState", 1);
    }

    /// <summary>
    /// Only while no review has been requested, this returns true on every 10th call and resets the
    /// counter. For example, the 10th call returns true and the 20th call returns true again. The
    /// counter is saved on each counted call, so it carries across sessions.
    /// </summary>
    public static bool CheckReviewRewardWin()
    {
        bool chance = false;
        if (reviewState == 0)
        {
            reviewShowCount++;
            if (reviewShowCount >= 10)
            {
                chance = true;
                reviewShowCount = 0;
            }
            PlayerPrefs.SetInt("reviewShowCount", reviewShowCount);
        }
        return chance;
    }

    /// <summary>
    /// Default duel address, replaced by OnPlayerData whenever the player record carries a
    /// non-empty duelIp.
    /// </summary>
    public static string duelIp = "203.0.113.10";

    /// <summary>
    /// Opaque black, since the alpha component is 1.
    /// </summary>
    public static Color bgColor = new Color(0f, 0f, 0f, 1f);

    public static int doubledSoulAmount = 0;
}
