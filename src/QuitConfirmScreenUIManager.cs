/*
 * Confirming runs GameManager's exit tasks first, then calls Application.Quit.
 */
using UnityEngine;

public class QuitConfirmScreenUIManager : Singleton<QuitConfirmScreenUIManager> {
    
    public GameObject quitConfirmPanel;

    public void ShowQuitConfirm(bool show)
    {
        quitConfirmPanel.SetActive (show);
    }

    public void QuitYesButtonPressed() {
        SingletonPersistent<GameManager>.Instance.ExitGameTasks ();
        Application.Quit();
    }

    public void QuitNoButtonPressed() {
        ShowQuitConfirm (false);
    }


}
