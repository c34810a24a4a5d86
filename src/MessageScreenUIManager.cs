/*
 * Shows a single message panel with plain or I2-localized text, and closes it on tap or after a
 * timeout that Update counts while the panel is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageScreenUIManager : Singleton<MessageScreenUIManager>
{
	public GameObject messagePanel;
    public Text messageText;

    private float messagePanelTimer;

    /// <summary>
    /// Replaced on every show, so the 20-second value only applies before the first one.
    /// </summary>
    private float messagePanelTimeoutLimit = 20.0f;

    void Update()
    {
        //FORCE CLOSE
        if (messagePanel.activeSelf)
        {
            messagePanelTimer += Time.deltaTime;
            if (messagePanelTimer > messagePanelTimeoutLimit)
            {
                ShowMessagePanel(false, string.Empty, true);
            }
        }
    }

    public void ShowMessagePanel(bool show, string message, bool autoHide = true)
    {
        messagePanel.SetActive(show);
        messageText.text = message;
        if (show)
        {
            messagePanelTimer = 0.0f;

            if (autoHide)
            {
                // Longer text stays up longer: 60 characters give 5 seconds, while anything under
                // 24 characters gets the 2-second floor.
                messagePanelTimeoutLimit = Mathf.Max(2.0f, message.Length / 12.0f);
            }
            else
            {
                // In effect no auto-hide: about 11.5 days.
                messagePanelTimeoutLimit = 1000000.0f;
            }
        }
    }

    public void ShowMessagePanelLocalized(bool show, string key, bool autoHide = true)
    {
        ShowMessagePanel(show, I2.Loc.ScriptLocalization.Get(key), autoHide);
    }

    public void ShowMessagePanelLocalizedPlusNameAtFront(bool show, string name, string key, bool autoHide = true)
    {
        // The name is prepended with no separator, so any spacing has to come from the localized
        // text.
        ShowMessagePanel(show, name + I2.Loc.ScriptLocalization.Get(key), autoHide);
    }

    public void MessagePanelPressed()
    {
        ShowMessagePanel(false, string.Empty);
    }
}
