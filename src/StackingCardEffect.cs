/*
 * Spawns a pooled card sprite that drifts 20 units from its spawn point in a random direction,
 * tumbles and fades, then despawns itself back to the pool. Spawn starts the coroutine on the
 * spawned instance, so the animation runs on that object.
 */
using UnityEngine;
using System.Collections;

public class StackingCardEffect : MonoBehaviour {
	public SpriteRenderer sprite;
	
	public static void Spawn (StackingCardEffect prefab, Vector3 pos, Card card) {
		Transform trans = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
		StackingCardEffect effect = trans.GetComponent<StackingCardEffect>();
		effect.StartCoroutine(effect.Animate(card));
	}
	IEnumerator Animate (Card card) {
		// card.cardID is used directly as an index into stackCardSprites.
		sprite.sprite = GameManager.Instance.stackCardSprites[card.cardID];
		
		float angle = Random.Range(0, Mathf.PI * 2); 
		Vector3 target = transform.localPosition;
		target.x += Mathf.Cos(angle) * 20;
		target.y += Mathf.Sin(angle) * 20;

		float sp = 180;
		// Random spin of up to 180 degrees per second on each axis.
		Vector3 rot = new Vector3(Random.Range(-sp, sp), Random.Range(-sp, sp), Random.Range(-sp, sp)); 

		Color color = new Color(1, 1, 1, 0.75f);
		sprite.color = color;

		IEnumerator move = Auto.MoveTo(transform, target, 1, Ease.CubeOut);
		yield return null;
		// The move enumerator is stepped by hand once per frame. Alpha starts at 0.75 and drops
		// 0.5 per second, so it reaches zero only if the move lasts 1.5 seconds or more.
		while (move.MoveNext()) {
			color.a -= (Time.deltaTime * 0.5f);
			sprite.color = color;
			transform.Rotate(rot * Time.deltaTime);
			yield return null;
		}
		PoolBoss.Despawn(transform);
	}
}
