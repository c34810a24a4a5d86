/*
 * Connects the game to an Android in-app billing plugin. Start subscribes the store callbacks and
 * loads the store, and InitiatePurchase records the product id and asks the plugin to buy it. A
 * successful purchase is consumed at once, and its SKU and raw JSON are passed to
 * GameManager.RequestIAPPurchase; a failed one shows a localized message. Once billing connects,
 * product details are requested, and every product the inventory still reports as purchased is
 * consumed. The setup and product-retrieval handlers remove themselves after they first run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class IAPManager : SingletonPersistent<IAPManager> 
{
    // SKU's of items 
	public StoreProduct[] storeProducts;
    /// <summary>
    /// Set by InitiatePurchase, read for analytics in OnProductPurchased and then cleared, so it
    /// holds one pending purchase; a second purchase started before the callback overwrites it.
    /// </summary>
    private static string currentPurchaseId;
   
    void Start() 
    {
        Debug.Log("IAPManager: Instantiating IAPManager");
        initStoreKit();
    }

    public void InitiatePurchase(StoreProduct product)
    {
        Debug.Log("IAPManager: Initiating purchase of product: " + product.productID);
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("in_app_purchase_sent_to_androidnative_plugin");
        currentPurchaseId = product.productID;
        Debug.Log("IAPManager: setting currentPurchaseId to " + currentPurchaseId);
        buyItem(product);
    }

    // initialize the android store kit
	private void initStoreKit()
	{
        // Subscribed once in Start and never removed, unlike the two one-shot handlers further
        // down.
        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;    // Called when a product has been successfully purchased
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;      // Runs when a consumable product is consumed
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected; // Connection to the billing service was successfully established
        AndroidInAppPurchaseManager.Instance.LoadStore();                               // loads store inventory.
    }

   
    //Buy product
    protected static void buyItem(StoreProduct product) 
	{
		string sku = product.productID;

        AndroidInAppPurchaseManager.Instance.Purchase(sku);
    }
    
    // Consume product
    public static void consumeItem(StoreProduct product)
	{
		string sku = product.productID;
		consumeItemBySKU(sku);
    }


    public static void consumeItemBySKU(string SKU)
    {
        AndroidInAppPurchaseManager.Instance.Consume(SKU);
    }

    /// <summary>
    /// Consumes the SKU before reporting it, so the same product can be bought again.
    /// </summary>
    private static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase)
    {
        Debug.Log("IAPManager: Purchase OK: " + purchase.SKU + " Order ID: " + purchase.orderId);
        consumeItemBySKU(purchase.SKU);
		Debug.Log("IAPManager: sending RequestIAPPurchase SKU: " + purchase.SKU);
		SingletonPersistent<GameManager>.Instance.RequestIAPPurchase(purchase.SKU, purchase.originalJson);
	}

    private static void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase)
    {
    }

    
    // Store callbacks
    private static void OnProductPurchased(BillingResult result)
    {

        if (result.isSuccess)
        {
            OnProcessingPurchasedProduct(result.purchase);
        }
        else 
		{
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, I2.Loc.ScriptLocalization.Get("mPurchaseFailed") + " IAP error 2", true);
        }
        
        Debug.Log("IAPManager: Purchased Response: " + result.response.ToString() + " " + result.message);
        // Runs on success and on failure alike, and sends null if the callback arrives with no id
        // recorded.
        SingletonPersistent<AnalyticsManager>.Instance.SendPurchaseEvent(currentPurchaseId);
        currentPurchaseId = null;
    }

    //When an item is consumed
    private static void OnProductConsumed(BillingResult result)
    {
        if (result.isSuccess)
        {
            Debug.Log("IAPManager: Product consumed: " + result.response.ToString() + " " + result.message);

            OnProcessingConsumeProduct(result.purchase);
        } 
        else
        {
            Debug.Log("IAPManager: Product consume failed: " + result.response.ToString() + " " + result.message);
        }

        Debug.Log("IAPManager: Consume Response: " + result.response.ToString() + " " + result.message);

    }

    // Get symbol and local price by Product SKU
    // [0] = currency symbol, [1] = local price
    public List<string> getSymbolAndLocalPriceById(string SKU) 
    {
        List<string> symbolAndLocalPrice = new List<string>();
		GoogleProductTemplate product = SA_Singleton<AndroidInAppPurchaseManager>.Instance.Inventory.GetProductDetails(SKU);
		if(product.SKU != null)
		{
            symbolAndLocalPrice.Add(product.PriceCurrencyCode);
            string numericPrice = Regex.Replace(product.LocalizedPrice, "[^0-9.,]", string.Empty);
            symbolAndLocalPrice.Add(numericPrice);
        }   
        return symbolAndLocalPrice;
    }   

    private static void OnBillingConnected(BillingResult result)
    {
        // Unsubscribes first, so this handler runs at most once for each time it is subscribed.
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;

        if (result.isSuccess)
        {
            // Store connection is Successful. Next we loading product and customer purchasing details
			SA_Singleton<AndroidInAppPurchaseManager>.Instance.RetrieveProducDetails();
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            Debug.Log("IAPManager: Store connection successful");
        }

        Debug.Log("IAPManager: Connection Response: " + result.response.ToString() + " " + result.message);

    }

    private static void OnRetrieveProductsFinised(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;

        if(result.isSuccess)
        {
            Debug.Log("IAPManager: Loaded product names");

            //consume all purchased items
            foreach (GoogleProductTemplate product in AndroidInAppPurchaseManager.instance.Inventory.Products)
            {
				if (AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(product.SKU))
				{
					consumeItemBySKU(product.SKU);
					Debug.Log("IAPManager: product owned: " + product.Title + " ID: " + product.SKU);
				}
            }
       
        }
        else 
		{
            Debug.Log("IAPManager: Unable to load product names " + result.response.ToString() + " - " + result.message);
        }

        Debug.Log("IAPManager: Connection Response: " + result.response.ToString() + " " + result.message);
    }
}
