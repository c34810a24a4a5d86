/*
 * Drives the login layer. It blanks the name field's placeholder while the empty field is being
 * edited and restores it when typing ends on an empty field. On network success it hides both the
 * login layer and the faction selection panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginUIManager : Singleton<LoginUIManager>
{
    public GameObject loginLayer;

    public InputField nameInputField;
    public Text placeholderText;

    public void ShowLoginScreen(bool show)
    {
        loginLayer.SetActive(show);
        if (show)
        {

        }
    }

    public void DontShowPlaceHolderOnEmpty()
    {
        if (nameInputField.text.Length == 0)
        {
            placeholderText.text = string.Empty;
        }
    }

    public void ProcessDoneTyping()
    {
        if (nameInputField.text.Length == 0)
        {
            placeholderText.text = "Input name...";
        }
    }

    public void LoginButtonPressed()
    {
        // Only logs the entered name; no lookup happens here.
        Debug.Log("Searching DB for player named " + nameInputField.text);
    }

    public void NetworkProcessSuccess()
    {
        ShowLoginScreen(false);
        Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(false);
    }

	public void BackButtonPressed()
	{
        ShowLoginScreen(false);
	}
}
