using UnityEngine;

/// <summary>
/// The guided deck builder: each GuidedDeckBuilderStep is a run of guide pages over the deck
/// builder (guideSteps is indexed by the step). A click-to-proceed step advances on
/// NextButtonPressed; the others advance as the player selects deck cards. The guide closes after
/// the step's last page.
/// </summary>
public class GuidedDeckBuilderUIManager : Singleton<GuidedDeckBuilderUIManager>
{
	public GameObject guidedDeckBuilderPanel;
	public GuideStep[] guideSteps;

	private GuidedDeckBuilderStep currentStep = GuidedDeckBuilderStep.None;
	private int currentPage;

	public GuidedDeckBuilderStep GetCurrentDeckBuilderStep()
	{
		return currentStep;
	}

	public void ShowGuidedDeckBuilder(bool show, GuidedDeckBuilderStep step)
	{
		guidedDeckBuilderPanel.SetActive(show);
		if (show)
		{
			currentStep = step;
			currentPage = 0;
			// The tips panel the step was chosen from gives way to the guide.
			if (DeckBuilderUIManager.Instance.guidePanel.activeSelf)
			{
				DeckBuilderUIManager.Instance.ToggleGuidePanel();
			}
		}
		ShowPage(show);
	}

	public void NextButtonPressed()
	{
		if (guidedDeckBuilderPanel.activeSelf && guideSteps[(int)currentStep].clickToProceed)
		{
			AdvancePage();
		}
	}

	/// <summary>
	/// The card is selected in the deck builder as a plain tap would; on a step that waits for a
	/// card this also turns the page.
	/// </summary>
	public void DeckCardSelected(DeckBuilderDeckCardItem cardItem)
	{
		DeckBuilderUIManager.Instance.DeckCardSelected(cardItem);
		if (guidedDeckBuilderPanel.activeSelf && !guideSteps[(int)currentStep].clickToProceed)
		{
			AdvancePage();
		}
	}

	void AdvancePage()
	{
		currentPage++;
		if (currentPage < guideSteps[(int)currentStep].pages.Length)
		{
			ShowPage(true);
			return;
		}

		// The last page closes the guide; the step stays current for the deck builder's tips.
		ShowPage(false);
		guidedDeckBuilderPanel.SetActive(false);
	}

	void ShowPage(bool show)
	{
		if (currentStep == GuidedDeckBuilderStep.None)
		{
			return;
		}
		GameObject[] pages = guideSteps[(int)currentStep].pages;
		for (int i = 0; i < pages.Length; i++)
		{
			pages[i].SetActive(show && i == currentPage);
		}
	}
}
