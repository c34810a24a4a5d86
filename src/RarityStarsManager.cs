/*
 * Adds one star under gridParent per rarity point. Callers must clear first, since display
 * appends.
 */
using UnityEngine;
using System.Collections.Generic;

public class RarityStarsManager : MonoBehaviour {

    public GameObject gridParent;
    public GameObject starPrefab;
    public List<GameObject> stars; //instantiated

    public void DisplayRarityStars(int rarity) {
        for (int i = 0; i < rarity; i++) {
            GameObject star = GameObject.Instantiate(starPrefab) as GameObject;
            // Passing false keeps the prefab's local layout values instead of its world position.
            star.transform.SetParent(gridParent.transform, false);
            stars.Add(star);
        }
    }

    public void ClearRarityStars() {
        for (int i = 0; i < stars.Count; i++) {
            Destroy(stars[i]);
        }
        stars.Clear();
    }


}
