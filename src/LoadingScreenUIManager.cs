/*
 * Shows a loading overlay with a spinner and keeps it from staying up forever. Update counts how
 * long the panel is active and closes it after 30 seconds, and losing the server connection closes
 * it at once. The class listens to GameManager.onIsConnected only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenUIManager : Singleton<LoadingScreenUIManager>
{
    public GameObject loadingPanel;
    public Transform loadingSpinnerTransform;
    public int spinnerSpeed = 150;

    private float loadingPanelTimer;
    private float loadingPanelTimeoutLimit = 30.0f;

    void OnEnable()
    {
        GameManager.onIsConnected += ConnectionStatusChanged;
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    // Update is called once per frame
    void Update()
    {
        //FORCE CLOSE
        if (loadingPanel.activeSelf)
        {
            loadingPanelTimer += Time.deltaTime;
            if (loadingPanelTimer > loadingPanelTimeoutLimit)
            {
                Debug.LogError("Loading Timeout, something went wrong");
                Loading(false);
            }

            // Negative z rotation turns the spinner clockwise at spinnerSpeed degrees per second,
            // 150 by default.
            if (loadingSpinnerTransform != null)
                loadingSpinnerTransform.Rotate(0f, 0f, Time.deltaTime * -spinnerSpeed);
        }
    }

    public void Init()
    {

    }

    private void ConnectionStatusChanged(bool isConnected)
    {
        if (!isConnected)
        {
            Loading(false);
        }
    }

    public void Loading(bool show)
    {
        // Every show or hide restarts the count, so each new load gets a fresh 30 seconds.
        loadingPanelTimer = 0f;
        loadingPanel.SetActive(show);
    }
}
