using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Full-size result card: after an enhance or evolve it shows the new level, attack and defense
/// against the old ones; for a card pack or a new card it shows the card won. OK hands back to the
/// flow that opened it (the next card of the pack, or the full-screen card view).
/// </summary>
public class UpgradeResultsScreenUIManager : Singleton<UpgradeResultsScreenUIManager>
{
	public GameObject resultsPanel;
	public UpgradeCardListItem resultCardItem;
	public Text cardNameText;
	public Text levelText;
	public Text attackText;
	public Text defenseText;

	private ResultScreenViewMode currentMode = ResultScreenViewMode.None;
	private bool hasOldValues;
	private int oldLevel;
	private int oldAttack;
	private int oldDefense;
	private int newAttackBonus;
	private int newDefenseBonus;

	/// <summary>
	/// The values before the upgrade, and the card's bonuses after it, for the next results shown.
	/// </summary>
	public void PassOldValues(int _oldLevel, int _oldAttack, int _oldDefense, int _attackBonus, int _defenseBonus)
	{
		hasOldValues = true;
		oldLevel = _oldLevel;
		oldAttack = _oldAttack;
		oldDefense = _oldDefense;
		newAttackBonus = _attackBonus;
		newDefenseBonus = _defenseBonus;
	}

	public void ShowResultsScreen(bool show, Card card, ResultScreenViewMode mode)
	{
		resultsPanel.SetActive(show);
		if (!show)
		{
			if (resultCardItem.card != null)
			{
				resultCardItem.UnloadImage();
			}
			hasOldValues = false;
			return;
		}

		currentMode = mode;
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		bool upgrade = hasOldValues && (mode == ResultScreenViewMode.Enhance || mode == ResultScreenViewMode.Evolve);
		int attack = gm.GetCardAttackByLevel(card) + (upgrade ? newAttackBonus : card.attackBonus);
		int defense = gm.GetCardDefenseByLevel(card) + (upgrade ? newDefenseBonus : card.defenseBonus);

		resultCardItem.card = card;
		resultCardItem.LoadImage();
		resultCardItem.ShowEvolutionNoteBox(mode == ResultScreenViewMode.Evolve);
		cardNameText.text = card.cardName;
		if (upgrade)
		{
			levelText.text = ScriptLocalization.Get("mLevel") + " " + oldLevel + " > " + card.level;
			attackText.text = oldAttack + " > " + attack;
			defenseText.text = oldDefense + " > " + defense;
		}
		else
		{
			levelText.text = ScriptLocalization.Get("mLevel") + " " + card.level;
			attackText.text = attack.ToString();
			defenseText.text = defense.ToString();
		}
	}

	public void ResultsOKButtonPressed()
	{
		if (!resultsPanel.activeSelf)
		{
			return;
		}
		ResultScreenViewMode mode = currentMode;
		currentMode = ResultScreenViewMode.None;
		ShowResultsScreen(false, null, mode);

		if (mode == ResultScreenViewMode.CardPacks)
		{
			// Shows the next card of the pack, or leaves the opening when it was the last.
			Singleton<CardPackOpeningManager>.Instance.ShowNextCardWon();
		}
		else if ((mode == ResultScreenViewMode.Enhance || mode == ResultScreenViewMode.Evolve) && FullScreenUpgradeableUIManager.Instance.fullScreenPanel.activeSelf)
		{
			FullScreenUpgradeableUIManager.Instance.ResultsClosed();
		}
		else if (mode == ResultScreenViewMode.Enhance)
		{
			Singleton<EnhanceScreenUIManager>.Instance.EnhanceResultsOKButtonPressed();
		}
	}
}
