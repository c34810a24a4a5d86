using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The row of evolution dots on a card: one dot per evolution step, the steps reached coloured by
/// the card's faction and the rest in the empty colour.
/// </summary>
public class EvolutionDotManager : MonoBehaviour
{
	public Image[] evolutionDots;
	public Color emptyDotColor = new Color(0.3f, 0.3f, 0.3f, 1f);

	public void SetColors(FactionType faction, int evolution)
	{
		Color factionColor = SingletonPersistent<GameManager>.Instance.factionColors[(int)faction];
		for (int i = 0; i < evolutionDots.Length; i++)
		{
			evolutionDots[i].gameObject.SetActive(true);
			evolutionDots[i].color = (i < evolution) ? factionColor : emptyDotColor;
		}
	}

	public void HideEvolutionDots()
	{
		for (int i = 0; i < evolutionDots.Length; i++)
		{
			evolutionDots[i].gameObject.SetActive(false);
		}
	}
}
