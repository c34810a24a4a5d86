/*
 * Pops up an offer when the player lacks a currency. It picks the enabled store product of that
 * currency with the smallest amount still covering the need, and shows its price, amount, icon and
 * background color. The popup optionally moves to a target and hides after a delay or on purchase,
 * which starts the IAP purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotEnoughCurrencyPopupManager : Singleton<NotEnoughCurrencyPopupManager>
{
    public GameObject notEnoughCurrencyPopupPanel;
    public Transform panelAnchor;

    public Text amountOfCurrencyText;
    public Text priceForItemText;
    public Image currencyIcon;
    public Image currencyBackground;

    /// <summary>
    /// The product chosen by the last show; PurchaseButtonPressed buys it.
    /// </summary>
    private StoreProduct itemToPurchase;

    //shows "not enough" popup
    public void ShowNotEnoughCurrencyPopup(bool show, int currencyNeeded, InGameCurrency currency, Transform target = null)
    {
        notEnoughCurrencyPopupPanel.SetActive(show);

        if (show)
        {
            //show cheapest item of the currency number needed
            float numCheap = Mathf.Infinity;
            for (int i = 0; i < SingletonPersistent<IAPManager>.Instance.storeProducts.Length; i++)
            {
                StoreProduct localItem = SingletonPersistent<IAPManager>.Instance.storeProducts[i];
                if (localItem.currencyType == currency && localItem.isEnabled &&
                    localItem.amount < numCheap && localItem.amount >= currencyNeeded)
                {
                    numCheap = localItem.amount;
                    itemToPurchase = SingletonPersistent<IAPManager>.Instance.storeProducts[i];
                }
            }


            priceForItemText.text = "$" + itemToPurchase.priceUSD.ToString();
            amountOfCurrencyText.text = itemToPurchase.amount.ToString();
            // Sprites and colors are indexed by the currency enum's integer value.
            currencyIcon.sprite = Singleton<UIManager>.Instance.currencySprites[(int)currency];
            currencyBackground.color = Singleton<UIManager>.Instance.currencyBackgroundColors[(int)currency];
            // Auto-hides after three seconds; showing again restarts the wait.
            CancelInvoke("HideAfterDelay");
            Invoke("HideAfterDelay", 3.0f);

            //if target is assigned, anchor popup position to the target
            if (target != null)
            {
                panelAnchor.position = target.position;
            }
        }
    }

    private void HideAfterDelay()
    {
        // Only the false matters; the amount and currency are not used when hiding.
        ShowNotEnoughCurrencyPopup(false, 0, InGameCurrency.Hard);
    }

    public void PurchaseButtonPressed()
    {
        // Cancels every pending invoke on this component, including the auto-hide, since the popup
        // is closed directly below.
        CancelInvoke();
        if (itemToPurchase != null)
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mProcessTransaction");
            SingletonPersistent<IAPManager>.Instance.InitiatePurchase(itemToPurchase);
            ShowNotEnoughCurrencyPopup(false, 0, InGameCurrency.Hard);
        }
        else
        {
            Debug.LogError("ERROR at NotEnoughCurrency. Item to Purchase is null.");
        }
    }
}
