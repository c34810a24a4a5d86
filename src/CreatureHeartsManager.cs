/*
 * Shows a creature's hearts as heart prefabs under gridParent, one per level; the first durability
 * hearts use the sprite for that level and the rest use sprite 0.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CreatureHeartsManager : MonoBehaviour {

	/**************************************
    * Public members
    **************************************/
    
	public GameObject			gridParent;
	public GameObject			creatureHeartPrefab;


    /**************************************
    * Private members
    **************************************/
	
	private List<GameObject>	hearts;

	public void DisplayCreatureHearts (int durability, int level)
	{
		if (hearts == null)
		{
			hearts = new List<GameObject>();
		}

		// Hearts are appended, and earlier ones stay until ClearCreatureHearts runs. For example,
		// level 3 with durability 2 gives two hearts with sprite 3 and one with sprite 0.
		for (int i = 0; i < level; i++)
        {
            GameObject prefab = Instantiate(creatureHeartPrefab);
            prefab.transform.SetParent(gridParent.transform, false);
			
			if (i < durability)
			{														
				// creatureHeartLevelSprites must have an entry at index level.
				prefab.GetComponent<Image>().sprite = SingletonPersistent<GameManager>.Instance.creatureHeartLevelSprites[level];	
			}
			else
			{
				prefab.GetComponent<Image>().sprite = SingletonPersistent<GameManager>.Instance.creatureHeartLevelSprites[0];					
			}

			hearts.Add(prefab);			
		}
	}

	public void ClearCreatureHearts ()
	{
		if (hearts != null)
		{
			for (int i = 0; i < hearts.Count; i++)
			{
				Destroy(hearts[i]);
			}			
			hearts.Clear();
		}		
	}
}
