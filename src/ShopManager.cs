/*
 * Sells in-game jade through Unity IAP and builds the shop buttons. On Start, if the static store
 * controller is still null, it registers each active entry of SetupManager.data.iaps as a
 * consumable and starts asynchronous initialization. When initialization succeeds, OnInitialized
 * keeps the controller and extension provider in static fields and builds one button per store
 * product that SetupManager.iapsById knows. The store calls ProcessPurchase on a purchase, which
 * grants jade, closes the popup and hides the loader. CurrencyTools formats localized prices and
 * ordinal numbers.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Advertisements;
using Newtonsoft.Json;

public class ShopManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static so a ShopManager created after a scene reload reuses the initialized store instead of
    /// initializing it again.
    /// </summary>
    private static IStoreController storeController;
    private static IExtensionProvider storeExtensionProvider;

    public static ShopManager instance;

    public GameObject loader;
    public ShopBuyButton prefab;
    public PopUp popup;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroys the whole parent hierarchy, so only the first surviving root stays active
            // across scene loads.
            Destroy(transform.parent.gameObject);
        }
    }

    public bool uiInitialized;
    void Start()
    {
        DontDestroyOnLoad(transform.parent.gameObject);

        // A null controller means initialization never succeeded, either on the first run or after
        // OnInitializeFailed, so purchasing is attempted again here.
        if (storeController == null)
        {
            this.InitializePurchasing();
        }
        else if(uiInitialized == false)
        {
            InitializeUI();
        }
    }

    bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Inactive entries are never registered, so they never appear in storeController.products
        // and get no button in InitializeUI.
        for(int i = 0; i < SetupManager.data.iaps.Count; i++)
        {
            if(SetupManager.data.iaps[i].isActive)
                builder.AddProduct(SetupManager.data.iaps[i].id, ProductType.Consumable);
        }
       
        // The result arrives later through OnInitialized or OnInitializeFailed, not through a
        // return value.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Grants jade for an id directly, without going through the store, by repeating
    /// ProcessPurchase's steps. An unknown id is only logged, and the loader is hidden in both
    /// cases.
    /// </summary>
    public void BuyProductID(string productId)
    {
        if (SetupManager.iapsById.ContainsKey(productId))
        {
            Analytics.CustomEvent("purchaseVerified_" + productId);
            EconomyManager.GetInstance().GainJade(SetupManager.iapsById[productId].jadeAmount);
            popup.Close();
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", productId));
        }

        loader.SetActive(false);
    }

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
	    storeController = controller;
	    storeExtensionProvider = extensions;

	    if (uiInitialized == false)
	        this.InitializeUI();
	}


	/// <summary>
	/// The controller stays null here, so the next Start call retries initialization.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}


	/// <summary>
	/// Returning Complete makes Unity IAP finish the consumable transaction so it is not delivered
	/// again. Unrecognized ids are completed too, which means they are dropped rather than retried.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
        if (SetupManager.iapsById.ContainsKey(args.purchasedProduct.definition.id))
        {
            Analytics.CustomEvent("purchaseVerified_" + args.purchasedProduct.definition.id);
            EconomyManager.GetInstance().GainJade(SetupManager.iapsById[args.purchasedProduct.definition.id].jadeAmount);
            popup.Close();
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        loader.SetActive(false);

        return PurchaseProcessingResult.Complete;
    }


	/// <summary>
	/// Hides the loader so the shop UI is not left blocked after a cancelled or failed purchase.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
        loader.SetActive(false);
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}

    /// <summary>
    /// Requires storeController to be set. The index i walks the store's product array and is also
    /// used to pick the sprite, so sprites needs at least as many entries as that array, and a
    /// skipped product still uses up its sprite slot.
    /// </summary>
    public void InitializeUI()
    {
        for(int i = 0; i < storeController.products.all.Length; i++)
        {
            if (SetupManager.iapsById.ContainsKey(storeController.products.all[i].definition.id))
            {
                SetupManager.Iaps iap = SetupManager.iapsById[storeController.products.all[i].definition.id];

                var newBtn = Instantiate(prefab);

                newBtn.manager = this;
                newBtn.id = iap.id;
                newBtn.image.sprite = newBtn.sprites[i];
                newBtn.image.SetNativeSize();
                // Clones are parented next to the prefab so they lay out as its siblings.
                // Resetting the local scale undoes any scale change caused by reparenting.
                newBtn.transform.SetParent(prefab.transform.parent);
                newBtn.transform.localScale = Vector3.one;

                if (iap.discountAmount > 0)
                {
                    newBtn.discountObject.SetActive(true);
                    // For example, a discountAmount of 20 gives "%20 " followed by the translated
                    // word for discount.
                    newBtn.discountText.text = "%" + iap.discountAmount + " " + Translator.TranslateText("discount");
                }
                else
                    newBtn.discountObject.SetActive(false);

                newBtn.jadeAmountText.text = iap.jadeAmount.ToString();

                string currencyCode = storeController.products.all[i].metadata.isoCurrencyCode;

                // If formatting throws, the raw localized price is shown with the ISO code
                // appended.
                try
                {
                    newBtn.priceText.text = CurrencyTools.FormatCurrency(storeController.products.all[i].metadata.localizedPrice, currencyCode);
                }
                catch
                {
                    newBtn.priceText.text = storeController.products.all[i].metadata.localizedPrice + " " + currencyCode;
                }

                newBtn.gameObject.SetActive(true);
            }
        }
    }

    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
}

public static class CurrencyTools
{
    /// <summary>
    /// Scans every specific culture, builds a RegionInfo from its LCID and takes the first culture
    /// whose ISO currency symbol matches, ignoring case. For "usd" the amount is formatted with
    /// that culture's symbol and separators. With no match, 4.5 becomes "4.50" with no symbol.
    /// </summary>
    public static string FormatCurrency(this decimal amount, string currencyCode)
    {
        var culture = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)
            .Select(c => new { c, r = new System.Globalization.RegionInfo(c.LCID) })
            .Where(a => a.r != null && a.r.ISOCurrencySymbol.ToUpper() == currencyCode.ToUpper())
            .Select(a => a.c)
            .FirstOrDefault();

        if (culture == null)
        {
            return amount.ToString("0.00");
        }
        else
        {
            return string.Format(culture, "{0:C}", amount);
        }
    }

    /// <summary>
    /// A tens digit of 1 forces "th", so 11, 12 and 112 get "th". Otherwise the last digit decides:
    /// 22 gives a remainder of 2 and a tens digit of 2, which yields "22nd".
    /// </summary>
    public static string Ordinal(int number)
    {
        int rem = number % 10;
        string suffix = Math.Floor((decimal)number % 100 / 10) == 1 ? "th" :
        rem == 1 ? "st" :
        rem == 2 ? "nd" :
        rem == 3 ? "rd" : "th";
        return string.Format("{0}{1}", number, suffix);
    }
}
