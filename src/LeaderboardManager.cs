/*
 * Empty MonoBehaviour: its Start and Update have no body.
 */
using UnityEngine;

public class LeaderboardManager : MonoBehaviour 
{
    
    void Start() {}
    void Update() {}
}
