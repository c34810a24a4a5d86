using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Shows the rewards won in a quest battle one after another, each for a moment or until its
/// panel is closed, then calls that reward's callback. Also counts the HUD coins up as coins
/// drop from killed enemies.
/// </summary>
public class RewardScreenUIManager : Singleton<RewardScreenUIManager>
{
	public GameObject rewardPanel;
	public Text rewardText;
	public float rewardShowTime = 1.5f;
	public float coinAnimationSpeed = 50f;	// coins counted per second

	private Queue<KeyValuePair<BattleRewards, Action>> pendingRewards = new Queue<KeyValuePair<BattleRewards, Action>>();
	private Action currentOnClosed;
	private bool showingReward;
	private Coroutine closeRoutine;

	public void ShowRewards(BattleRewards reward, Action onClosed = null)
	{
		pendingRewards.Enqueue(new KeyValuePair<BattleRewards, Action>(reward, onClosed));
		if (!showingReward)
		{
			ShowNextReward();
		}
	}

	void ShowNextReward()
	{
		var next = pendingRewards.Dequeue();
		showingReward = true;
		currentOnClosed = next.Value;
		rewardText.text = GetRewardText(next.Key);
		rewardPanel.SetActive(true);
		closeRoutine = StartCoroutine(CloseAfter(rewardShowTime));
	}

	/// <summary>
	/// Only one kind is set per reward; a creature piece is the reward with nothing else set.
	/// </summary>
	string GetRewardText(BattleRewards reward)
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		if (reward.coins > 0)
		{
			return "+" + reward.coins + " " + ScriptLocalization.Get("mfCandiesEx");
		}
		if (reward.gems > 0)
		{
			return "+" + reward.gems + " " + ScriptLocalization.Get("mfFishheadsEx");
		}
		if (reward.stackCardQuantity > 0)
		{
			Card stackCard;
			gm.masterStackCardDeckByCardID.TryGetValue(reward.stackCardID, out stackCard);
			return "+" + reward.stackCardQuantity + " " + (stackCard != null ? stackCard.cardName : "#" + reward.stackCardID);
		}
		if (reward.ticketID >= 0)
		{
			return "+1 " + (TicketType)reward.ticketID + " ticket";
		}
		if (reward.xp > 0)
		{
			return "+" + reward.xp + " XP";
		}
		int creatureID = reward.creaturePieceID / 5;
		string creatureName = creatureID < gm.masterCreatureDeck.Length ? gm.masterCreatureDeck[creatureID].cardName : "#" + creatureID;
		return "+1 " + creatureName + " piece " + (reward.creaturePieceID % 5 + 1);
	}

	IEnumerator CloseAfter(float time)
	{
		yield return new WaitForSeconds(time);
		closeRoutine = null;
		CloseReward();
	}

	public void CloseButtonPressed()
	{
		if (!showingReward)
		{
			return;
		}
		if (closeRoutine != null)
		{
			StopCoroutine(closeRoutine);
			closeRoutine = null;
		}
		CloseReward();
	}

	void CloseReward()
	{
		rewardPanel.SetActive(false);
		showingReward = false;

		Action onClosed = currentOnClosed;
		currentOnClosed = null;
		if (onClosed != null)
		{
			onClosed();
		}

		// the callback may already have shown a new reward
		if (!showingReward && pendingRewards.Count > 0)
		{
			ShowNextReward();
		}
	}

	/// <summary>
	/// After delay (the coins' flight), the HUD coin count rises by amount while the candy spins.
	/// </summary>
	public void IncrementCoinDisplay(int amount, float delay)
	{
		StartCoroutine(CountCoins(amount, delay));
	}

	IEnumerator CountCoins(int amount, float delay)
	{
		yield return new WaitForSeconds(delay);

		HUDUIManager hud = Singleton<HUDUIManager>.Instance;
		hud.SpinCandyIcon(amount, coinAnimationSpeed);

		int from;
		if (!int.TryParse(hud.coinsText.text, out from))
		{
			from = SingletonPersistent<GameManager>.Instance.playerStats.currentCoins - amount;
		}
		float time = amount / coinAnimationSpeed;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			hud.coinsText.text = ((int)Mathf.Lerp(from, from + amount, t / time)).ToString();
			yield return null;
		}
		hud.coinsText.text = (from + amount).ToString();
	}
}
