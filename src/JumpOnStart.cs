/*
 * Snaps this object's ScrollRectSnapToTargetJust to its first item when the scene starts.
 */
using UnityEngine;

public class JumpOnStart : MonoBehaviour
{
    void Start()
    {
        GetComponent<ScrollRectSnapToTargetJust>().JumpToIndex(0);
    }
}
