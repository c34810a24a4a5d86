/*
 * A deck card slot that opens the enhance level screen for its card only when canEnhance is set,
 * and otherwise logs.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnhanceCardSlotItem : UpgradeCardSlotItem
{
    public bool canEnhance;

    public void SelectCardForEnhancing()
    {
        if (canEnhance)
            EnhanceScreenUIManager.Instance.EnhanceCardEntrySelected(myCard);
        else
            Debug.Log("Cannot Enhance. Card already max level");
    }

}
