using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using BayatGames.SaveGameFree;
using UnityEngine.UI;

// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// These IDs are registered with the builder and compared ordinally against receipt product
    /// IDs, so each must match the store's product ID exactly.
    /// </summary>
    public static string kProductIDEndlessMode = "endless_mode";
    public static string kProductIDOneMonthNoAd = "noads_onemonth";
    public static string kProductIDForeverNoAd = "noads_forever";

    /// <summary>
    /// Static, so the references outlive this component; Start skips initialization whenever a
    /// controller is already set.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private static System.Action<bool> purchaseResultCallback;
    private static System.Action restoreDoneCallback;

    void Awake()
    {
        // Sets the Android indicator style before any StartActivityIndicator call below uses it.
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.DontShow);
    }

    /// <summary>
    /// Purchase flags get a false default first, so later loads of these keys find a value before
    /// any purchase or restore writes them.
    /// </summary>
    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Make sure the purchase flags exist before connecting to Purchasing
            if (!SaveGame.Exists("endlessPurchased"))
                SaveGame.Save("endlessPurchased", false);

            if (!SaveGame.Exists("isAdFreePurchased"))
                SaveGame.Save("isAdFreePurchased", false);

            if (!SaveGame.Exists("onemonthPurchased"))
                SaveGame.Save("onemonthPurchased", false);

            if (!SaveGame.Exists("foreverPurchased"))
                SaveGame.Save("foreverPurchased", false);
            
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier with its store-specific identifiers.
        builder.AddProduct(kProductIDEndlessMode, ProductType.NonConsumable);
        // The one-month item is registered as Consumable, so it can be bought again;
        // ProcessPurchase decides whether its transaction is left Pending.
        builder.AddProduct(kProductIDOneMonthNoAd, ProductType.Consumable);
        builder.AddProduct(kProductIDForeverNoAd, ProductType.NonConsumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    /// <summary>
    /// Both references are assigned together in OnInitialized, so checking both only guards against
    /// a partial state.
    /// </summary>
    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    public void BuyEndlessMode()
    {
        // Buy the product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDEndlessMode);
    }

    public void BuyNoAdOneMonth()
    {
        BuyProductID(kProductIDOneMonthNoAd);
    }

    public void BuyNoAdForever()
    {
        BuyProductID(kProductIDForeverNoAd);
    }

    /// <summary>
    /// Failures here are only logged; the caller gets no result, and no indicator is started.
    /// </summary>
    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);
 
            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                Handheld.StartActivityIndicator();

                // The indicator started above is stopped in ProcessPurchase or OnPurchaseFailed.
                m_StoreController.InitiatePurchase(product);
                
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }
    

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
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
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            Handheld.StartActivityIndicator();

            // The result is only logged; restored products arrive through ProcessPurchase.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });

            // The refreshed receipt is wrapped in the unified Store/Payload JSON that
            // CrossPlatformValidator parses, and the receipt string is inserted unescaped between
            // the quotes.
            apple.RefreshAppReceipt((receipt) => {

                string payload;

                payload = @"{ ""Store"": ""AppleAppStore"", ""Payload"": """ + receipt + @""" }";

                CheckSubscription(payload);

            }, 
            delegate() {

                // On refresh failure nothing is saved, so the stored purchase flags keep their
                // previous values.
                return;
            });
            
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        // All three IDs are registered in InitializePurchasing. These cached price strings are
        // overwritten with "Error" or "Exception" when a later receipt check fails.
        SaveGame.Save("onemonthprice", m_StoreController.products.WithID(kProductIDOneMonthNoAd).metadata.localizedPriceString);
        SaveGame.Save("endlessprice", m_StoreController.products.WithID(kProductIDEndlessMode).metadata.localizedPriceString);
        SaveGame.Save("foreverprice", m_StoreController.products.WithID(kProductIDForeverNoAd).metadata.localizedPriceString);

        // Runs after every successful initialization on every platform, recomputing the endless
        // and forever flags from the receipts the store reports.
        CheckSubscriptionForAndroid();
    }
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not successfully initialized. Awake in nervous anticipation.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Endless and forever are saved only after their receipt validates. The one-month flag is
    /// saved true first and then overwritten by CheckMonthlySubForAndroid. Unknown IDs fall through
    /// to Complete.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Handheld.StopActivityIndicator();

        if (String.Equals(args.purchasedProduct.definition.id, kProductIDEndlessMode, StringComparison.Ordinal))
        {
            if (IsReceiptValidFor(args.purchasedProduct.receipt, kProductIDEndlessMode))
            {
                // If validation fails, nothing is saved, but Complete is still returned, so the
                // store will not deliver this transaction again.
                SaveGame.Save("endlessPurchased", true);

                UpdateMenuButton();
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDOneMonthNoAd, StringComparison.Ordinal))
        {
            SaveGame.Save("onemonthPurchased", true);

            UpdateMenu();
            
            // Pending leaves the transaction open while the subscription is active. Complete
            // finishes it, which lets the consumable be bought again.
            if(CheckMonthlySubForAndroid(args.purchasedProduct.receipt))
            {
                return PurchaseProcessingResult.Pending;
            }
            else
            {
                return PurchaseProcessingResult.Complete;
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDForeverNoAd, StringComparison.Ordinal))
        {
            if (IsReceiptValidFor(args.purchasedProduct.receipt, kProductIDForeverNoAd))
            {
                SaveGame.Save("foreverPurchased", true);

                UpdateMenu();
            }
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Returns true if any product in the validated receipt matches. Apple receipts can list
    /// several products. Any exception, including an invalid receipt, yields false.
    /// </summary>
    private bool IsReceiptValidFor(string receipt, string productId)
    {
        // The validator combines the generated tangle data with the bundle identifier, so a
        // receipt issued for another bundle ID fails validation.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
        AppleTangle.Data(), Application.identifier);

        try
        {
            foreach (IPurchaseReceipt productReceipt in validator.Validate(receipt))
            {
                if (productReceipt.productID.Equals(productId))
                    return true;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

        return false;
    }

    /// <summary>
    /// Rewrites all four flags from one receipt. A product absent from the receipt ends up false,
    /// and isAdFreePurchased is always saved false here. On a security failure the prices become
    /// "Error"; on any other exception they become "Exception".
    /// </summary>
    void CheckSubscription(string receipts)
    {
        Handheld.StopActivityIndicator();

        bool endlessPurchased = false;
        bool isAdFree = false;
        bool onemonthPurchased = false;
        bool foreverPurchased = false;

        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
        AppleTangle.Data(), Application.identifier);

        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contains multiple products.
            var result = validator.Validate(receipts);

            // For non-subscription products, you must track previous purchases and ignore
            // them if not applicable to gameplay progress. Either way, you can use the
            // product ID to determine if the player paid for it.
            // For subscription products, product ID is independent from the identifier used to
            // distinguish between renewal periods.

            // For each product, identify the purchase and interact
            // with the application in specific ways.
            foreach (IPurchaseReceipt productReceipt in result)
            {
                if (productReceipt.productID.Equals(kProductIDEndlessMode))
                {
                    endlessPurchased = true;
                }
                else if(productReceipt.productID.Equals(kProductIDForeverNoAd))
                {
                    foreverPurchased = true;
                }
                else if (productReceipt.productID.Equals(kProductIDOneMonthNoAd))
                {
                    // The value set here is always replaced by the IsSubActive result below.
                    onemonthPurchased = true;

                    if (IsSubActive(productReceipt))
                    {
                        onemonthPurchased = true;
                    }
                    else
                        onemonthPurchased = false;
                }
            }
        }
        catch (IAPSecurityException e)
        {
            Debug.Log(e.ToString());
            endlessPurchased = false;
            isAdFree = false;
            onemonthPurchased = false;
            foreverPurchased = false;

            SaveGame.Save("endlessprice", "Error");
            SaveGame.Save("onemonthprice", "Error");
            SaveGame.Save("foreverprice", "Error");
        }
        catch(Exception e)
        {
            Debug.Log(e.ToString());
            endlessPurchased = false;
            isAdFree = false;
            onemonthPurchased = false;
            foreverPurchased = false;

            SaveGame.Save("endlessprice", "Exception");
            SaveGame.Save("onemonthprice", "Exception");
            SaveGame.Save("foreverprice", "Exception");
        }

        SaveGame.Save("endlessPurchased", endlessPurchased);
        SaveGame.Save("isAdFreePurchased", isAdFree);
        SaveGame.Save("onemonthPurchased", onemonthPurchased);
        SaveGame.Save("foreverPurchased", foreverPurchased);

        UpdateMenu();
    }

    /// <summary>
    /// Returns whether the receipt holds an active one-month purchase. It returns false when that
    /// product is absent or validation throws, and it always saves isAdFreePurchased as false.
    /// </summary>
    bool CheckMonthlySubForAndroid(string receipt)
    {
        Handheld.StopActivityIndicator();

        bool isAdFree = false;
        bool onemonthPurchased = false;

        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
        AppleTangle.Data(), Application.identifier);

        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contains multiple products.
            var result = validator.Validate(receipt);

            Debug.Log("Receipt is valid.");

            // For non-subscription products, you must track previous purchases and ignore
            // them if not applicable to gameplay progress. Either way, you can use the
            // product ID to determine if the player paid for it.
            // For subscription products, product ID is independent from the identifier used to
            // distinguish between renewal periods.

            // For each product, identify the purchase and interact
            // with the application in specific ways.
            foreach (IPurchaseReceipt productReceipt in result)
            {
               if (productReceipt.productID.Equals(kProductIDOneMonthNoAd))
                {
                    onemonthPurchased = true;

                    if (IsSubActive(productReceipt))
                    {
                        onemonthPurchased = true;
                    }
                    else
                        onemonthPurchased = false;
                }
            }
        }
        catch (IAPSecurityException e)
        {
            Debug.Log(e.ToString());
            isAdFree = false;
            onemonthPurchased = false;

            SaveGame.Save("onemonthprice", "Error");
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            isAdFree = false;
            onemonthPurchased = false;

            SaveGame.Save("onemonthprice", "Exception");
        }

        SaveGame.Save("isAdFreePurchased", isAdFree);
        SaveGame.Save("onemonthPurchased", onemonthPurchased);

        UpdateMenu();

        return onemonthPurchased;
    }

    /// <summary>
    /// Products without a receipt contribute nothing, and every flag starts false, so a product
    /// whose receipt is gone clears its stored flag. The one-month flag is not touched here.
    /// </summary>
    void CheckSubscriptionForAndroid()
    {
        bool endlessPurchased = false;
        bool isAdFree = false;
        bool foreverPurchased = false;

        foreach(Product item in m_StoreController.products.all)
        {
            GooglePurchaseData purchase = new GooglePurchaseData(item.receipt);
            
            if (item.hasReceipt)
            {
                try
                {
                    var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                    AppleTangle.Data(), Application.identifier);

                    // On Google Play, result has a single product ID.
                    // On Apple stores, receipts contains multiple products.
                    var result = validator.Validate(item.receipt);

                    // The product ID comes from the Google purchase JSON rather than the validated
                    // result; validation only matters here by throwing on a bad receipt.
                    if(purchase.json.productId.Equals(kProductIDEndlessMode))
                    {
                        endlessPurchased = true;
                    }
                    if(purchase.json.productId.Equals(kProductIDForeverNoAd))
                    {
                        foreverPurchased = true;
                    }
                }
                catch (IAPSecurityException e)
                {
                    Debug.Log(e.ToString());
                    // A failure on one product resets flags set earlier in the loop, though later
                    // products can set them again.
                    endlessPurchased = false;
                    isAdFree = false;
                    foreverPurchased = false;

                    SaveGame.Save("endlessprice", "Error");
                    SaveGame.Save("onemonthprice", "Error");
                    SaveGame.Save("foreverprice", "Error");
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    endlessPurchased = false;
                    isAdFree = false;
                    foreverPurchased = false;

                    SaveGame.Save("endlessprice", "Exception");
                    SaveGame.Save("onemonthprice", "Exception");
                    SaveGame.Save("foreverprice", "Exception");
                }
            }
        }
        SaveGame.Save("endlessPurchased", endlessPurchased);
        SaveGame.Save("isAdFreePurchased", isAdFree);
        SaveGame.Save("foreverPurchased", foreverPurchased);

        UpdateMenu();

        Handheld.StopActivityIndicator();
    }

    /// <summary>
    /// The expiry is the purchase date plus the number of days in the purchase month. A purchase on
    /// 15 January (31 days) expires on 15 February; one on 10 February in a non-leap year (28 days)
    /// expires on 10 March. The result is compared with the current UTC time.
    /// </summary>
    public bool IsSubActive(IPurchaseReceipt e)
    {
        int daysInCurrentMonth = DateTime.DaysInMonth(e.purchaseDate.Year, e.purchaseDate.Month);
        DateTime monthlydue = e.purchaseDate.AddDays(daysInCurrentMonth);

        if (monthlydue > DateTime.Now.ToUniversalTime())
        {
            return true;
        }

        return false;

    }

    /// <summary>
    /// Stops the indicator started in BuyProductID. Saved flags are left unchanged.
    /// </summary>
    public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Handheld.StopActivityIndicator();

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    void UpdateMenu()
    {
        // Requires a "MainScript" object carrying MenuAnimations in the loaded scene; otherwise
        // Find returns null and the next line throws.
        GameObject mainScript = GameObject.Find("MainScript");

        MenuAnimations animations = mainScript.GetComponent<MenuAnimations>();

        animations.UpdateAdButtons();
    }

    /// <summary>
    /// Called only after an endless-mode purchase validates.
    /// </summary>
    void UpdateMenuButton()
    {
        GameObject mainScript = GameObject.Find("MainScript");

        MenuAnimations animations = mainScript.GetComponent<MenuAnimations>();

        animations.SetDefaultSelection();
    }
}
