using UnityEngine;

public class CompressionTestManager : MonoBehaviour {
	public GameObject[]			images;
	private int 				currentImageIndex;

	// Use this for initialization
	void Start () {
		currentImageIndex = 0;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Advances to the next image and wraps back to the first, so exactly one image is active
	/// afterwards; an empty array throws.
	/// </summary>
	public void CycleImages ()
	{
		currentImageIndex++;

		if (currentImageIndex >= images.Length)
		{
			currentImageIndex = 0;
		}

		for (int i = 0; i < images.Length; i++)
		{
			images[i].SetActive(false);
		}

		images[currentImageIndex].SetActive(true);
	}
}
