/*
 * Lays a 3D progress bar between two map nodes: DrawPath points this object at the end node and
 * stretches it along local z to the nodes' distance, and SetProgressBar scales the inner bar along
 * z as a fraction of that length.
 */
using UnityEngine;

public class MapBarController : MonoBehaviour
{
    public GameObject progressBarCube;
    public GameObject barBackgroundCube;

    public GameObject startNode;
    public GameObject endNode;

	// Use this for initialization
	void Start ()	
    {
	
	}

    public void DrawPath(GameObject start, GameObject end)
    {
        startNode = start;
        endNode = end;

        transform.LookAt(endNode.transform);
        // Example: nodes 5 units apart give a z scale of 5.
        transform.localScale = new Vector3(1, 1,
                                            Vector3.Distance(startNode.transform.position, 
                                                             endNode.transform.position));
    }

	// Update is called once per frame
	void Update ()
    {
	
	}

    public void SetProgressBar(float newScale)
    {
        // Capped at 1, so 1.4 gives 1; values below 1 pass unchanged.
        progressBarCube.transform.localScale = new Vector3(1f, 1f, Mathf.Min(newScale, 1f));
    }
}
