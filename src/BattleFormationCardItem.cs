/*
 * Holds one battle-grid card's Card, side, slot and health, and plays the visuals for them.
 * Battle3DUIManager adds it to a new object and calls InitCard, which builds the child image and
 * text objects, sets MaxHealth by card type and fills the bar; the part fields stay empty until
 * then. Damage and healing change CurrentHealth, and UpdateHealthBar carries the number, stack
 * count and bar to the screen, animated or at once. The other methods each start a short coroutine
 * that tints, shakes, tilts or fades the card; all but the fade restore the card when they end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A card on the battle grid: its Card, side, grid slot, health and state, and the small
/// animations the battle visualization plays on it. Built in code by Battle3DUIManager.
/// </summary>
public class BattleFormationCardItem : MonoBehaviour
{
	public Card myCard;
	public CardBattleStateType myBattleState = CardBattleStateType.Alive;

	public Image myCardImage;
	public Image myRangeBox;
	public Image myHealthBar;
	public Text myHealthText;
	public Text myStackQuantityText;
	public GameObject myAttackBuffIcon;
	public GameObject myDefenseBuffIcon;

	public float healthBarTime = 0.25f;
	public float tiltAngle = 12f;
	public float tiltTime = 0.15f;
	public float shakeTime = 0.3f;
	public float shakeAmount = 0.08f;
	public float cardDeathFadeTime = 0.3f;

	public int CurrentHealth { get; private set; }
	public int MaxHealth { get; private set; }
	public bool IsPlayerTeam { get; private set; }
	public int GridRow { get; private set; }
	public int GridColumn { get; private set; }

	/// <summary>
	/// A stack card loses one card per stackCardHealthPerCard of health, e.g. 25 health left of
	/// 10 per card is 3 cards.
	/// </summary>
	public int CurrentStackCardQuantity
	{
		get
		{
			if (myCard.cardType != CardType.StackCard)
			{
				return 1;
			}
			return Mathf.CeilToInt((float)CurrentHealth / SingletonPersistent<GameManager>.Instance.stackCardHealthPerCard);
		}
	}

	private Color baseCardColor = Color.white;
	/// <summary>
	/// The health the bar shows right now; it lags CurrentHealth while AnimateHealthBar runs, so a
	/// restarted animation starts from where the last one stopped.
	/// </summary>
	private float displayedHealth;
	private Coroutine healthBarRoutine;

	public void InitCard(Card card, bool isPlayerTeam, int row, int column, int stackQuantity)
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		myCard = card;
		IsPlayerTeam = isPlayerTeam;
		GridRow = row;
		GridColumn = column;
		myBattleState = CardBattleStateType.Alive;

		myCardImage = CreatePart<Image>("CardImage");
		myRangeBox = CreatePart<Image>("RangeBox");
		myHealthBar = CreatePart<Image>("HealthBar");
		myHealthText = CreatePart<Text>("HealthText");
		myStackQuantityText = CreatePart<Text>("StackQuantityText");
		myAttackBuffIcon = CreatePart<Image>("AttackBuffIcon").gameObject;
		myDefenseBuffIcon = CreatePart<Image>("DefenseBuffIcon").gameObject;
		myAttackBuffIcon.SetActive(false);
		myDefenseBuffIcon.SetActive(false);

		// health as the server computes it: evolutions add health to characters, creatures grow
		// 10% per level and a stack holds stackCardHealthPerCard per card
		Sprite sprite = null;
		switch (card.cardType)
		{
			case CardType.StackCard:
				// Max(1, ...) gives a stack of 0 the health of one card; with 10 per card, 3 cards
				// give 30.
				MaxHealth = gm.stackCardHealthPerCard * Mathf.Max(1, stackQuantity);
				baseCardColor = GameManager.stackCardColor;
				if (gm.stackCardSprites != null)
				{
					gm.stackCardSprites.TryGetValue(card.cardID, out sprite);
				}
				break;
			case CardType.Creature:
				// Creature cards get no sprite lookup, so their image keeps a null sprite and
				// shows only the creature colour.
				MaxHealth = gm.ComputeCreatureStatByLevel(card.health, Mathf.Max(1, card.level));
				baseCardColor = GameManager.creatureCardColor;
				break;
			default:
				// Evolution 1 or below adds nothing; health 50, evolution 3 and a gain of 5 give
				// 50 + 2 × 5 = 60.
				MaxHealth = card.health + Mathf.Max(0, card.evolution - 1) * gm.evolutionHealthGain;
				baseCardColor = Color.white;
				if (gm.cardSprites != null)
				{
					gm.cardSprites.TryGetValue(card.cardID, out sprite);
				}
				break;
		}
		CurrentHealth = MaxHealth;
		displayedHealth = MaxHealth;

		myCardImage.sprite = sprite;
		myCardImage.color = baseCardColor;
		// Stack cards take the stack colour for the range box; other cards index factionColors by
		// their faction's int value.
		myRangeBox.color = card.cardType == CardType.StackCard ? GameManager.stackCardColor : gm.factionColors[(int)card.faction];
		myRangeBox.canvasRenderer.SetAlpha(1f);
		// Fills the bar at once and writes the health and stack texts for full health.
		UpdateHealthBar(false);
	}

	T CreatePart<T>(string partName) where T : Component
	{
		GameObject part = new GameObject(partName);
		part.transform.SetParent(transform);
		part.transform.localPosition = Vector3.zero;
		return part.AddComponent<T>();
	}

	public void ReceiveDamage(int damage)
	{
		// Clamps at 0 and leaves the bar alone; a later UpdateHealthBar call shows the change.
		CurrentHealth = Mathf.Max(0, CurrentHealth - damage);
	}

	public void ReceiveHealing(float healPercentage)
	{
		// The heal is a share of MaxHealth and is capped at it: MaxHealth 60 and 0.25 heal 15, so
		// 50 becomes 60, not 65.
		CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + Mathf.RoundToInt(MaxHealth * healPercentage));
		UpdateHealthBar(true);
	}

	public void UpdateHealthBar(bool animate)
	{
		myHealthText.text = CurrentHealth.ToString();

		if (myCard.cardType == CardType.StackCard)
		{
			int quantity = CurrentStackCardQuantity;
			myStackQuantityText.text = "x" + quantity;
			Color c = myCardImage.color;
			// Only the alpha changes, set from the cards left, so the card's tint stays.
			c.a = SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(quantity);
			myCardImage.color = c;
		}
		else
		{
			myStackQuantityText.text = string.Empty;
		}

		// A running animation is stopped first, so only one coroutine writes displayedHealth and
		// the bar.
		if (healthBarRoutine != null)
		{
			StopCoroutine(healthBarRoutine);
			healthBarRoutine = null;
		}

		// Coroutines cannot start on an inactive object, and MaxHealth 0 would divide by zero in
		// AnimateHealthBar, so both cases set the bar at once.
		if (animate && MaxHealth > 0 && gameObject.activeInHierarchy)
		{
			healthBarRoutine = StartCoroutine(AnimateHealthBar());
		}
		else
		{
			displayedHealth = CurrentHealth;
			myHealthBar.fillAmount = MaxHealth > 0 ? displayedHealth / MaxHealth : 0f;
		}
	}

	IEnumerator AnimateHealthBar()
	{
		float from = displayedHealth;
		for (float t = 0f; t < healthBarTime; t += Time.deltaTime)
		{
			// Lerps from the shown value, not the old health, so an interrupted animation does not
			// jump.
			displayedHealth = Mathf.Lerp(from, CurrentHealth, t / healthBarTime);
			myHealthBar.fillAmount = displayedHealth / MaxHealth;
			yield return null;
		}
		displayedHealth = CurrentHealth;
		myHealthBar.fillAmount = MaxHealth > 0 ? displayedHealth / MaxHealth : 0f;
		healthBarRoutine = null;
	}

	public void KillCard()
	{
		myBattleState = CardBattleStateType.Dead;
		// Health goes to 0 without a bar update; the card fades and is turned off anyway.
		CurrentHealth = 0;
		myAttackBuffIcon.SetActive(false);
		myDefenseBuffIcon.SetActive(false);
		FadeOut(cardDeathFadeTime);
	}

	/// <summary>
	/// Fades the card away, then turns it off.
	/// </summary>
	public void FadeOut(float time)
	{
		StartCoroutine(FadeAndHide(time));
	}

	IEnumerator FadeAndHide(float time)
	{
		// Only alpha is faded, from the current alpha, so the tint and a stack card's lowered
		// alpha are the starting point.
		Color start = myCardImage.color;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			Color c = start;
			c.a = Mathf.Lerp(start.a, 0f, t / time);
			myCardImage.color = c;
			yield return null;
		}
		// Turned off, not destroyed; Battle3DUIManager destroys the object when it prepares the
		// next battle.
		gameObject.SetActive(false);
	}

	public void MoveCard(Vector2 position)
	{
		// Keeps the current z so only x and y change; the move takes GameManager.cardMoveTime.
		StartCoroutine(Auto.MoveTo(transform, new Vector3(position.x, position.y, transform.localPosition.z), SingletonPersistent<GameManager>.Instance.cardMoveTime, Ease.Linear));
	}

	public void ChangeGridPosition(int row, int column)
	{
		// Only the indices change; MoveCard moves the object itself.
		GridRow = row;
		GridColumn = column;
	}

	/// <summary>
	/// Tints the card in its faction colour (brightened by intensity) and back over time.
	/// </summary>
	public void FlashFactionColor(float time, float intensity)
	{
		Color faction = SingletonPersistent<GameManager>.Instance.factionColors[(int)myCard.faction];
		// Each channel is scaled and capped at 1, e.g. 0.6 with intensity 2 gives 1; the card's
		// current alpha is kept.
		Color flash = new Color(Mathf.Min(1f, faction.r * intensity), Mathf.Min(1f, faction.g * intensity), Mathf.Min(1f, faction.b * intensity), myCardImage.color.a);
		StartCoroutine(Flash(flash, time));
	}

	public void HitFlash()
	{
		StartCoroutine(Flash(new Color(1f, 1f, 1f, myCardImage.color.a), SingletonPersistent<GameManager>.Instance.cardDeathFlashTime));
	}

	IEnumerator Flash(Color flash, float time)
	{
		Color start = myCardImage.color;
		float half = time * 0.5f;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			// The blend weight rises to 1 at half time and falls back: with time 0.4, t 0.1 and t
			// 0.3 both give 0.5.
			myCardImage.color = Color.Lerp(start, flash, t < half ? t / half : (time - t) / half);
			yield return null;
		}
		// The start colour is put back exactly, whatever frame time the loop ended on.
		myCardImage.color = start;
	}

	public void ShakeCard()
	{
		StartCoroutine(Shake());
	}

	IEnumerator Shake()
	{
		Vector3 start = transform.localPosition;
		for (float t = 0f; t < shakeTime; t += Time.deltaTime)
		{
			// Each frame picks a new offset from the start, not from the last offset, so the card
			// does not drift.
			transform.localPosition = start + new Vector3(Random.Range(-shakeAmount, shakeAmount), Random.Range(-shakeAmount, shakeAmount), 0f);
			yield return null;
		}
		transform.localPosition = start;
	}

	public void ShowAttackBuff(bool show)
	{
		myAttackBuffIcon.SetActive(show);
	}

	public void ShowDefenseBuff(bool show)
	{
		myDefenseBuffIcon.SetActive(show);
	}

	// an attacker leans toward the other side, a hit card leans away from it
	public void AttackTilt()
	{
		StartCoroutine(Tilt(IsPlayerTeam ? tiltAngle : -tiltAngle));
	}

	public void HitTilt()
	{
		StartCoroutine(Tilt(IsPlayerTeam ? -tiltAngle : tiltAngle));
	}

	IEnumerator Tilt(float angle)
	{
		for (float t = 0f; t < tiltTime * 2f; t += Time.deltaTime)
		{
			// k goes from 0 to 1 over tiltTime and back over the next tiltTime: tiltTime 0.15 and
			// t 0.225 give k 0.5.
			float k = t < tiltTime ? t / tiltTime : 2f - t / tiltTime;
			transform.localRotation = Quaternion.Euler(angle * k, 0f, 0f);
			yield return null;
		}
		// Ends at the identity rotation, not at the rotation the card had before.
		transform.localRotation = Quaternion.identity;
	}
}
