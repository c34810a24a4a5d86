/*
 * Lets the player pick a name, either typed or generated by GameManager, as part of the tutorial
 * and cutscene flow. ConfirmButtonSelected checks the length and records whether the generated
 * name was kept, both in a PlayMaker global and in tutorial analytics. It then stores the name on
 * playerStats, closes the panel, advances the cutscene dialogue and broadcasts NameEntered.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterNameUIManager : Singleton<EnterNameUIManager>
{
    public GameObject enterNamePanel;

    public InputField nameInputField;

    public Text placeholderText;

    private string randomNameGenerated;

    public void ShowEnterNameScreen(bool show)
    {
        // The field is refilled with the stored name on every call, including when hiding.
        nameInputField.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
        enterNamePanel.SetActive(show);

        // Rebuilds the input field so the new text is drawn straight away.
        nameInputField.Rebuild(CanvasUpdate.LatePreRender);
    }

    public void PopulateFieldWithGeneratedName()
    {
        string randomName = SingletonPersistent<GameManager>.Instance.CreateRandomPlayerName();
        randomNameGenerated = randomName;
        nameInputField.text = randomName;
    }

    public void ConfirmButtonSelected()
    {
        // Accepts 4 to 20 characters inclusive; for example, 3 is rejected and 20 is accepted.
        if (nameInputField.text.Length < 4 || nameInputField.text.Length > 20)
        {
            MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNameChars", true);
            return;
        }

        Debug.Log("Player selected name: " + nameInputField.text);

        string tutorialName = PlayMakerGlobals.Instance.Variables.GetFsmString("tutorialEventName").Value;

        // The comparison is exact, so any edit to the generated name is recorded as a unique name.
        if (nameInputField.text == randomNameGenerated)
        {
            PlayMakerGlobals.Instance.Variables.GetFsmBool("UsedRandomName").Value = true;
            TutorialManager.Instance.SendEventToAnalyticsWithString2(tutorialName, "continueWithStockName", randomNameGenerated);
        }
        else
        {
            PlayMakerGlobals.Instance.Variables.GetFsmBool("UsedRandomName").Value = false;
            TutorialManager.Instance.SendEventToAnalyticsWithString3(tutorialName, "uniqueNameEntered", randomNameGenerated, nameInputField.text);
        }

        SingletonPersistent<GameManager>.Instance.playerStats.playerName = nameInputField.text;

        ShowEnterNameScreen(false);
        CutsceneManager.Instance.DisplayNextDialogue();

        PlayMakerFSM.BroadcastEvent("NameEntered");
    }
}
