/*
 * Sets a family tab's label to "X of Y collected". X is the number of distinct owned character
 * names in the family, and Y is the number of master-deck entries for it. The Aristocrats, Pigs
 * and Specials tabs also add Roadies, Muerto and Yokai respectively.
 */
using UnityEngine;
using System.Linq;

using UnityEngine.UI;

public class CollectionFamilyInfoTab : MonoBehaviour
{

	public FamilyType familyType;
	public Text cardCountText;

	public void UpdateCountText()
	{
		// Counting distinct names makes several owned copies of one character, at different
		// levels, count once.
		int value = SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Where(x=>x.family == familyType)
			.Where(x=>x.cardType == CardType.Character)
				.Select(x=>x.cardName)
					.Distinct().Count();
		
		// Distinct here applies to whole master-deck entries, not names, and no card type filter
		// is applied.
		int max = SingletonPersistent<GameManager>.Instance.masterCharacterDeck
			.Where(x=>x.family == familyType)
				.Distinct().Count();

		if(familyType == FamilyType.Aristocrats)
		{
			// The added family's owned count filters by name only, without the Character type
			// check used above.
			value += SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Where(x=>x.family == FamilyType.Roadies)
				.Select(x=>x.cardName)
					.Distinct().Count();

			max += SingletonPersistent<GameManager>.Instance.masterCharacterDeck
				.Where(x=>x.family == FamilyType.Roadies)
					.Distinct().Count();
		}

		// Pigs also count Muerto, as the Pigs page of the collection holds both.
		if(familyType == FamilyType.Pigs)
		{
			value += SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Where(x=>x.family == FamilyType.Muerto)
				.Select(x=>x.cardName)
					.Distinct().Count();

			max += SingletonPersistent<GameManager>.Instance.masterCharacterDeck
				.Where(x=>x.family == FamilyType.Muerto)
					.Distinct().Count();
		}

		// The Specials tab also counts Yokai.
		if(familyType == FamilyType.Specials)
		{
			value += SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Where(x=>x.family == FamilyType.Yokai)
				.Select(x=>x.cardName)
					.Distinct().Count();
			
			max += SingletonPersistent<GameManager>.Instance.masterCharacterDeck
				.Where(x=>x.family == FamilyType.Yokai)
					.Distinct().Count();
		}
		
		// Joins the counts with the localized "hOf" and "hCollected" strings. For example, value 7
		// and max 12 give "7 <hOf> 12 <hCollected>".
		cardCountText.text = value.ToString()+" "+I2.Loc.ScriptLocalization.Get("hOf")+" "+max.ToString()+" "+I2.Loc.ScriptLocalization.Get("hCollected");
	}
}
