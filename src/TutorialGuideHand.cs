/*
 * Moves a guide hand by displacement while iTween fades its alpha from myAlphaValue to zero, then
 * snaps it back and repeats with no end. Start records the start position and alpha, and TweenMe
 * launches both tweens. The fade's update callback restarts the cycle once alpha reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialGuideHand : MonoBehaviour {
    public Vector3 displacement;
    public Image myImage;
    public float moveTime;
	private float startingAlphaValue;
    public float myAlphaValue = 3;
    private Vector3 startPos;
    private Vector3 endPos;
    private Color startColor;
    private GameObject myGameObject;

    void Start()
    {
        
        startPos = transform.position;
        myGameObject = gameObject;
        endPos = startPos + displacement;
        startColor = myImage.color;
        startingAlphaValue = myAlphaValue;
        TweenMe();
    }

    public void TweenMe()
    {
        iTween.MoveBy(gameObject, iTween.Hash("x" , displacement.x, "y", displacement.y, "z", displacement.z, "time", moveTime, "easetype", iTween.EaseType.easeOutQuad));
        iTween.ValueTo(gameObject, iTween.Hash("from",myAlphaValue,"to",0,"time" , moveTime, "onupdatetarget", myGameObject,"onupdate","tweenOnUpdateCallBack", "easetype", iTween.EaseType.easeOutQuad));
    }
     
    void tweenOnUpdateCallBack(float newValue)
    {
        myAlphaValue = newValue;
        // Alpha is capped at 0.9, so with the default start of 3 the hand stays nearly opaque
        // until the fade drops below 0.9.
        myImage.color = new Color(myImage.color.r,myImage.color.g,myImage.color.b,Mathf.Min(0.9f,myAlphaValue));   
        if(myAlphaValue <= 0)
        {
            myAlphaValue = startingAlphaValue;
            transform.position = startPos;
            TweenMe();
        }
    }
}
