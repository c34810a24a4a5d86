using UnityEngine;

[System.Serializable]
public struct GuideStep
{
    public GuidedDeckBuilderStep deckBuilderStep;
    public GameObject[] pages;
    public bool clickToProceed;
    /// <summary>
    /// Sets every page's active state on each call, so one call fully decides what is shown; an
    /// index out of range leaves every page hidden.
    /// </summary>
    public void ActivatePage(int currPage)
    {
        for (int i = 0; i < pages.Length; i ++) {
            if (i == currPage)
                pages[i].SetActive(true);
            else
                pages[i].SetActive(false);
        }
    }
}
