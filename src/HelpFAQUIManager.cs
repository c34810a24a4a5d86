using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// The FAQ panel, opened from the help options of the home screen or of the deck builder; each
/// place has its own questions and answers (I2 keys), one per entry text.
/// </summary>
public class HelpFAQUIManager : Singleton<HelpFAQUIManager>
{
	public GameObject faqPanel;
	public Text faqTitleText;
	public Text[] faqEntryTexts;

	public string homeScreenTitleKey = "mFAQHomeTitle";
	public string[] homeScreenFAQKeys = { "mFAQHome1", "mFAQHome2", "mFAQHome3" };
	public string deckBuilderTitleKey = "mFAQDeckBuilderTitle";
	public string[] deckBuilderFAQKeys = { "mFAQDeckBuilder1", "mFAQDeckBuilder2", "mFAQDeckBuilder3" };

	public void HomeScreenFAQButtonPressed()
	{
		Singleton<HomeScreenUIManager>.Instance.helpOptionsPanel.SetActive(false);
		ShowFAQ(homeScreenTitleKey, homeScreenFAQKeys);
	}

	public void DeckBuilderFAQButtonPressed()
	{
		Singleton<DeckBuilderUIManager>.Instance.helpOptionsPanel.SetActive(false);
		ShowFAQ(deckBuilderTitleKey, deckBuilderFAQKeys);
	}

	public void CloseFAQButtonPressed()
	{
		faqPanel.SetActive(false);
	}

	private void ShowFAQ(string titleKey, string[] entryKeys)
	{
		faqTitleText.text = ScriptLocalization.Get(titleKey);
		for (int i = 0; i < faqEntryTexts.Length; i++)
		{
			bool used = i < entryKeys.Length;
			faqEntryTexts[i].gameObject.SetActive(used);
			faqEntryTexts[i].text = used ? ScriptLocalization.Get(entryKeys[i]) : string.Empty;
		}
		faqPanel.SetActive(true);
	}
}
