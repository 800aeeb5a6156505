/*
 * Holds the player's two currencies, souls and jades, as anti-cheat ObscuredInt values in one
 * persistent singleton that is built lazily. GetInstance creates the host object, survives scene
 * loads and reads both balances from ObscuredPrefs. Spending methods check the balance, subtract
 * and save at once. GainJade also saves at once, but GainSoul only changes memory and relies on a
 * later SaveSouls call. Saving souls also re-checks soul achievements.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class EconomyManager : MonoBehaviour
{
    private static EconomyManager instance;

    public ObscuredInt souls;
    public ObscuredInt jades;

    public static EconomyManager GetInstance()
    {
        // First call builds the object and loads saved balances; later calls return the same
        // component.
        if(instance == null)
        {
            GameObject gameObject = new GameObject();
            gameObject.name = "EconomyManager";
            gameObject.transform.position = Vector3.zero;

            DontDestroyOnLoad(gameObject);
            instance = gameObject.AddComponent<EconomyManager>();
            instance.LoadData();
        }
        return instance;
    }

    void Start()
    {
        
    }

    private void LoadData()
    {
        souls = ObscuredPrefs.GetInt("souls", 0);
        jades = ObscuredPrefs.GetInt("jades", 0);
    }

    /// <summary>
    /// Writes plain PlayerPrefs under the same keys, while LoadData reads only through
    /// ObscuredPrefs.
    /// </summary>
    public void SaveUnEncrypted()
    {
        PlayerPrefs.SetInt("souls", (int)souls);
        PlayerPrefs.SetInt("jades", (int)jades);
    }

    public void SaveSouls()
    {
        ObscuredPrefs.SetInt("souls", souls);
        CheckSoulAchievements();
    }

    public void SaveJades()
    {
        ObscuredPrefs.SetInt("jades", jades);
    }

    /// <summary>
    /// An equal amount is allowed and leaves the balance at zero; a larger one returns false and
    /// changes nothing.
    /// </summary>
    public bool TryBuyWithSoul(ObscuredInt amount)
    {
        if(amount > souls)
        {
            return false;
        }

        souls -= amount;
        SaveSouls();
        return true;
    }

    /// <summary>
    /// Doubles the amount before adding it, e.g. 5 becomes 10, and returns the doubled value
    /// without saving.
    /// </summary>
    public int GainSoul(ObscuredInt amount)
    {
        amount = (int)((int)amount * 2f);
        souls += amount;
        
        return amount;
    }

    public bool TryBuyWithJade(ObscuredInt amount)
    {
        if (amount > jades)
        {
            return false;
        }

        jades -= amount;
        SaveJades();
        return true;
    }

    public void GainJade(ObscuredInt amount)
    {
        jades += amount;
        SaveJades();
    }

    /// <summary>
    /// Walks the category at index 1 from its last entry backwards and completes only the first one
    /// whose amount the balance reaches, so one call completes at most one achievement.
    /// </summary>
    public void CheckSoulAchievements()
    {
        for (int i = SetupManager.data.achievementCategories[1].achievements.Count - 1; i >= 0; i--)
        {
            if (SetupManager.data.achievementCategories[1].achievements[i].amount <= souls)
            {
                SetupManager.data.achievementCategories[1].achievements[i].Complete();
                break;
            }
        }
    }
}
