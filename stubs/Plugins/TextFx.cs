// Stand-in for the TextFx text-animation plugin's legacy EffectManager (TextFx.LegacyContent). Nothing
// is drawn: the effect "plays" for effectDuration seconds after it is enabled, then Playing turns
// false; SetEndState ends it at once.
using UnityEngine;

namespace TextFx.LegacyContent
{
	public class EffectManager : MonoBehaviour
	{
		public float effectDuration = 1.5f;
		float remaining;

		public bool Playing { get { return remaining > 0f; } }

		void OnEnable()
		{
			remaining = effectDuration;
		}

		void Update()
		{
			if (remaining > 0f)
				remaining -= Time.deltaTime;
		}

		public void SetEndState()
		{
			remaining = 0f;
		}
	}
}
