using UnityEngine;
using UnityEngine.UI;

public class PVPSwirlController : MonoBehaviour {

    public RectTransform myRectTransform;
    public float zRotationSpeed = -5f;

    // Update is called once per frame
    void Update() {
        // Rotates by a fixed amount per frame, so the spin speed depends on frame rate.
        myRectTransform.Rotate(0,0, (zRotationSpeed));
    }
}
