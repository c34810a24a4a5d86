/*
 * Spawns pooled battle visuals: projectiles with explosions, point and candy streaks, ability cast
 * and hit effects, floating ability text and stacking card effects. Projectiles go through
 * FireProjectile, which is skipped when battle animation is off; the coroutine picks prefabs and
 * sounds by card type, curves the pooled object through a staggered midpoint, then despawns it and
 * leaves an explosion for two seconds. Ability effects pick a card-specific prefab or fall back to
 * faction-indexed arrays chosen by ability type. Two static fields carry the stagger between
 * projectiles fired close together.
 */
using UnityEngine;
using System.Collections;

public class EffectManager : Singleton<EffectManager>
{
	/// <summary>
	/// Inspector pairing of a card id with a cast effect that overrides the faction default for
	/// that card.
	/// </summary>
	[System.Serializable]
	public class CardSpecificPrefab
	{
		public int cardID;
		public Transform prefab;
	}

	/// <summary>
	/// The faction arrays are indexed by (int)faction, so each needs an entry for every faction
	/// value that reaches it.
	/// </summary>
	public Transform[] factionProjectiles;
	public Transform[] factionExplosions;

	public Transform[] factionBuffCastEffects;
	public Transform[] factionHexCastEffects;
	public Transform[] factionBuffHitEffects;
	public Transform[] factionHexHitEffects;
	public Transform[] factionMagicBuffHitEffects;
	public Transform[] factionMagicHexHitEffects;
	public Transform[] factionProtectionBuffHitEffects;
	public Transform[] factionProtectionHexHitEffects;
	public Transform[] factionHealCastEffects;
	public Transform[] factionHealHitEffects;
	public Transform hitRandomCastEffect;
	public Transform hitRandomHitEffect;

	public Transform[] factionPassiveBuffCastEffects;
	public Transform[] factionPassiveAtkBuffReceiveEffects;
	public Transform[] factionPassiveDefBuffReceiveEffects;

	public CardSpecificPrefab[] cardSpecificCastEffects;

	public Transform stackingProjectile;
	public Transform stackingExplosion;
	public Transform creatureProjectile;
	public Transform creatureExplosion;
	public Transform battleDeathParticle;
    public Transform coinFeedbackParticle;
    public GameObject areaClearEffect;
    public GameObject regionClearEffect;

    public AbilityEffectText abilityEffectText;
	public StackingCardEffect stackingCardEffect;
	public Transform pointEffect;
	public Transform candyProjectile;

	public void FireProjectile(Vector3 origin, Vector3 destination, Card card)
	{
		if (!BattleManager.Instance.showBattleAnimation)
			return;

		StartCoroutine(ProjectileAnimation(origin, destination, card));
	}

	/// <summary>
	/// Shared by all projectile coroutines to stagger arcs of shots fired within a second of each
	/// other.
	/// </summary>
	private static int projectileOffset;
	private static float lastProjectileTime;

	private IEnumerator ProjectileAnimation(Vector3 origin, Vector3 destination, Card card)
	{
		AudioEffect hitEffect = null;
		Transform projectilePrefab = null;
		Transform explosionPrefab = null;

		if (card.cardType == CardType.StackCard)
		{
			SingletonPersistent<AudioManager>.Instance.soulCardProjectileFire.Play();
			hitEffect = SingletonPersistent<AudioManager>.Instance.soulCardProjectileHit;
			projectilePrefab = stackingProjectile;
			explosionPrefab = stackingExplosion;
		}
        else if (card.cardType == CardType.Creature)
		{
			SingletonPersistent<AudioManager>.Instance.creatureProjectileFire.Play();
			hitEffect = SingletonPersistent<AudioManager>.Instance.creatureProjectileHit;
			projectilePrefab = creatureProjectile;
			explosionPrefab = creatureExplosion;
		}
        else if (card.cardType == CardType.Ability)
		{
			// Faction-coloured projectile, explosion and both sounds come from parallel arrays at
			// the same index; a negative faction only logs here.
			int factionIndex = (int)card.faction;
			if (factionIndex >= 0)
			{
				SingletonPersistent<AudioManager>.Instance.factionProjectileFire[factionIndex].Play();
				hitEffect = SingletonPersistent<AudioManager>.Instance.factionProjectileHit[factionIndex];
				projectilePrefab = factionProjectiles[factionIndex];
				explosionPrefab = factionExplosions[factionIndex];

			}
			else
			{
				Debug.Log("invalid: " + card.cardName + " / " + card.cardType);
			}
		}
        else
        {
			// Card types other than the three handled produce no projectile at all.
			yield break;
        }

        Transform projectile = PoolBoss.SpawnInPool(projectilePrefab, origin, Quaternion.identity);

        float duration = SingletonPersistent<GameManager>.Instance.projectileMoveTime;

        // A gap of over a second restarts the stagger, so a new volley begins with a centred arc.
        if (Mathf.Abs(Time.time - lastProjectileTime) > 1.0f)
		{
			projectileOffset = 1;
		}
		lastProjectileTime = Time.time;

		// The curve bends through the midpoint shifted on x. After a reset the offsets run 1, 2,
		// 3, 4, giving shifts 0, +10, -10, 0, so consecutive shots fan out.
		Vector3 arc = Vector3.Lerp(origin, destination, 0.5f);
		arc.x = arc.x + ((projectileOffset % 3) - 1) * 10.0f; //-1, 0, 1
		projectileOffset++;

		yield return StartCoroutine(Auto.CurveTo(projectile, arc, destination, duration, Ease.Linear));

		PoolBoss.Despawn(projectile);

		if (hitEffect != null)
		{
			hitEffect.Play();
		}

		// The explosion gets a random yaw so repeated hits don't look identical, and is returned
		// to the pool after two seconds.
		Transform explosion = PoolBoss.SpawnInPool(explosionPrefab, destination, Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f));

		yield return new WaitForSeconds(2.0f);
		PoolBoss.Despawn(explosion);
	}

	/// <summary>
	/// Returns the random flight time so the caller can wait for the streak to land.
	/// </summary>
	public float FireCandyProjectile(Vector3 origin)
	{
		float duration = Random.Range(0.5f, 1.0f);
		StartCoroutine(FirePointAnimation(candyProjectile, origin, new Vector3(5.2f, 54.0f), duration));
		return duration;
	}

	public float FirePointEffect(Vector3 origin)
	{
		float duration = Random.Range(0.5f, 1.0f);
		StartCoroutine(FirePointAnimation(pointEffect, origin, new Vector3(0.0f, 50.0f), duration));
		return duration;
	}

	/// <summary>
	/// Builds a control point off to one side of the straight path: the direction is turned 90
	/// degrees, scaled by a random -50..50 and added to the midpoint. From (0,0) to (0,50) with a
	/// roll of 20, the perpendicular is (-1,0), giving control (-20,25).
	/// </summary>
	private IEnumerator FirePointAnimation(Transform prefab, Vector3 origin, Vector3 destination, float duration)
	{
		// Keeps the path in the origin's depth plane.
		destination.z = origin.z;

		Vector3 control = destination - origin;
		control = new Vector3(-control.y, control.x);
		control.Normalize();
		control *= Random.Range(-50.0f, 50.0f);
		control = Vector3.Lerp(origin, destination, 0.5f) + control;
		

		Transform projectile = PoolBoss.SpawnInPool(prefab, origin, Quaternion.identity);
		yield return StartCoroutine(Auto.CurveTo(projectile, control, destination, duration, Ease.Linear));
		PoolBoss.Despawn(projectile);
	}
    
    public void SpawnAreaCompleteEffect(Vector3 targetPoint)
    {
    }

    public void SpawnRegionCompleteEffect(Vector3 targetPoint)
    {
    }
    
    public void SpawnCoinFeedbackParticle(Vector3 targetPoint) {
		// Moves the particle 5 units along -z from the target point.
		targetPoint.z = targetPoint.z - 5;
		// The coin particle is rotated -90 on x instead of the default rotation used by
		// DelayedSpawn.
		StartCoroutine(DelayedSpawn(coinFeedbackParticle, targetPoint, -90f, 0, 0));
    }
    
    public IEnumerator FireProjectileDelayed(Vector3 origin, Vector3 destination, Card card, float delay)
    {
        yield return new WaitForSeconds(delay);
        FireProjectile(origin, destination, card);
    }

	/// <summary>
	/// Waits half the projectile flight time before spawning, so the effect appears mid-flight; the
	/// spawned object is not despawned here.
	/// </summary>
	IEnumerator DelayedSpawn(Transform prefab, Vector3 position, float defaultX = 0, float defaultY = 90f, float defaultZ = -90f)
	{
		yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.projectileMoveTime / 2.0f);
		PoolBoss.SpawnInPool(prefab, position, Quaternion.Euler(defaultX, defaultY, defaultZ));
	}

	public void FireAbility(Vector3 origin, Vector3 destination)
    {
    }

	/// <summary>
	/// A null ability just shakes the caster card. Otherwise a card-specific prefab wins; failing
	/// that, the ability type chooses a faction array; unlisted types spawn nothing.
	/// </summary>
	public void ShowAbilityCastEffect(BattleFormationCardItem caster, Ability ability)
	{
		if (!BattleManager.Instance.showBattleAnimation)
			return;

		if (ability == null)
		{
			caster.ShakeCard();
			return;
		}

        Transform castPrefab = null;

		// First matching card id wins; later duplicates are ignored.
		if (cardSpecificCastEffects != null)
		{
			for (int i = 0; i < cardSpecificCastEffects.Length; i++)
			{
				if (caster.myCard.cardID == cardSpecificCastEffects[i].cardID)
				{
					castPrefab = cardSpecificCastEffects[i].prefab;
					break;
				}
			}
		}

        if (castPrefab == null)
        {
			switch (ability.abilityType)
			{
				case AbilityType.StartBuff:
				case AbilityType.BattleBuff:
				case AbilityType.StartBuffMagic:
				case AbilityType.StartBuffProtection:
					castPrefab = factionBuffCastEffects[(int)caster.myCard.faction];
					break;

				case AbilityType.StartHex:
				case AbilityType.BattleHex:
				case AbilityType.StartHexMagic:
				case AbilityType.StartHexProtection:
				case AbilityType.BattleHexMagic:
				case AbilityType.BattleHexProtection:
					castPrefab = factionHexCastEffects[(int)caster.myCard.faction];
					break;

				case AbilityType.BattleBuffMagic:
				case AbilityType.BattleBuffProtection:
					castPrefab = factionPassiveBuffCastEffects[(int)caster.myCard.faction];
					break;

				case AbilityType.Heal:
					castPrefab = factionHealCastEffects[(int)caster.myCard.faction];
					break;

				case AbilityType.BattleRandomHit:
					castPrefab = hitRandomCastEffect;
					break;
			}
        }

		if (castPrefab != null)
		{
			// The prefab's own local rotation is reused so the effect keeps its authored
			// orientation.
			PoolBoss.SpawnInPool(castPrefab, caster.transform.position, castPrefab.localRotation);
		}
	}

	/// <summary>
	/// Returns true only when a hit effect was spawned, so callers can tell whether anything
	/// appeared.
	/// </summary>
	public bool ShowAbilityHitEffect(BattleFormationCardItem target, Ability ability)
    {
		if (!BattleManager.Instance.showBattleAnimation)
			return false;

		Transform hitPrefab = null;

		switch (ability.abilityType)
		{
			case AbilityType.StartBuff:
			case AbilityType.BattleBuff:
			case AbilityType.StartBuffMagic:
			case AbilityType.StartBuffProtection:
				hitPrefab = factionBuffHitEffects[(int)target.myCard.faction];
				break;

			case AbilityType.StartHex:
			case AbilityType.BattleHex:
			case AbilityType.StartHexMagic:
			case AbilityType.StartHexProtection:
			case AbilityType.BattleHexMagic:
			case AbilityType.BattleHexProtection:
				hitPrefab = factionHexHitEffects[(int)target.myCard.faction];
				break;

			// Unlike the cast side, where both share one array, passive magic and protection buffs
			// get separate receive effects here.
			case AbilityType.BattleBuffMagic:
				hitPrefab = factionPassiveAtkBuffReceiveEffects[(int)target.myCard.faction];
				break;

			case AbilityType.BattleBuffProtection:
				hitPrefab = factionPassiveDefBuffReceiveEffects[(int)target.myCard.faction];
				break;

			case AbilityType.Heal:
				hitPrefab = factionHealHitEffects[(int)target.myCard.faction];
				break;

			case AbilityType.BattleRandomHit:
				hitPrefab = hitRandomHitEffect;
				break;
		}

		if (hitPrefab != null)
		{
			PoolBoss.SpawnInPool(hitPrefab, target.transform.position, hitPrefab.localRotation);
			return true;
		}
		else
		{
			return false;
		}
	}

	public void SpawnAbilityEffectText(Vector3 pos, Ability ability)
	{
		AbilityEffectText.Spawn(abilityEffectText, pos, ability);
	}

	public void SpawnAbilityEffectText(Vector3 pos, System.Collections.Generic.List<Ability> abilities)
	{
		AbilityEffectText.Spawn(abilityEffectText, pos, abilities);
	}

	public void SpawnAbilityEffectText(Vector3 pos, System.Collections.Generic.List<Ability> abilities, float atkBonus, float defBonus)
	{
		AbilityEffectText.Spawn(abilityEffectText, pos, abilities, atkBonus, defBonus);
	}

	public void SpawnStackingCardEffect(Vector3 pos, Card card)
	{
		StackingCardEffect.Spawn(stackingCardEffect, pos, card);
	}

	public void SpawnStackingCardEffects(Vector3 pos, Card card, int count)
	{
		// At most eight effects spawn per call; a count of 12 becomes 8, and zero or negative
		// spawns none.
		if (count > 8)
		{
			count = 8;
		}

		while (count > 0)
		{
			SpawnStackingCardEffect(pos, card);
			count--;
		}
	}
}
