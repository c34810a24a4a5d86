/*
 * Draws page-indicator dots under displayRect, with the selected page white and the others gray.
 * InitWithDotCount destroys earlier dots before building new ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PaginationDotView : MonoBehaviour {

    public RectTransform displayRect;
    public GameObject dotPrefab;
    public float spacing;

    private List<GameObject> dotImages;
    
    //instantiate this many dot prefabs
    public void InitWithDotCount(int c) {
        Reset();

        dotImages = new List<GameObject>();
        for (int i = 0; i < c; i++) {
            GameObject dot = GameObject.Instantiate(dotPrefab) as GameObject;
            dot.transform.SetParent(displayRect.transform);
            dot.transform.localScale = Vector3.one; //ain't workin, so hardcoding

            dotImages.Add(dot);
            // This runs on every pass, so after the loop dot 0 is white.
            UpdateWithSelectedIndex(0);
        }
    }

    //change colors of the dots accordingly
    public void UpdateWithSelectedIndex(int i) {
        for (int j = 0; j < dotImages.Count; j++) {
            // An index outside the list, such as -1, leaves every dot gray.
            dotImages[j].GetComponent<Image>().color = j == i ? Color.white : Color.gray;
        }
    }

    /// <summary>
    /// Destroys the dot objects but keeps the list; InitWithDotCount then replaces it.
    /// </summary>
    public void Reset() {
        if (dotImages != null) {
            for (int i = 0; i < dotImages.Count; i++) {
                Destroy(dotImages[i]);
            }
        }
    }

}
