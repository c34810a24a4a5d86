using UnityEngine;
using UnityEngine.UI;

public class MessageEntryItem : MonoBehaviour
{
	public Image newsTypeIcon;
	public Text messageDateText;
	public Text messageTitleText;
	[HideInInspector]
	public string fullMessageBody;

	void Start ()	
    {
	
	}

	public void MessagePressed()
	{
		Singleton<NewsScreenManager>.Instance.SetMessage(messageDateText.text.ToString(), messageTitleText.text.ToString(), fullMessageBody);
	}


	public void SetIcon()
	{

	}

	public void SetDate(string _date)
	{		
		messageDateText.text = _date;
	}

	public void SetTitle(string _title)
	{
		messageTitleText.text = _title;
	}

	public void SetMessageSnippet()
	{
		// Builds up to 29 body characters, three dots and a trailing null char. A shorter or
		// missing body leaves the rest null chars, and the resulting string is not used.
		char[] messageSnippet = new char[33];
		for (int i = 0; i < 29 && fullMessageBody != null && i < fullMessageBody.Length; i++)
		{
			messageSnippet[i] = fullMessageBody[i];
		}
		messageSnippet[29] = '.';
		messageSnippet[30] = '.';
		messageSnippet[31] = '.';
		messageSnippet[32] = '\0';
		string output = new string(messageSnippet);
	}

	public void SetMessageBody(string _message)
	{
		fullMessageBody = _message;
	}

	/// <summary>
	/// Only Standard sets a sprite; other icon types keep the prefab's current sprite.
	/// </summary>
	public void SetIcon(MessageIcons _icon)
	{
		switch (_icon)
		{
			case MessageIcons.Standard:
				newsTypeIcon.sprite = Singleton<NewsScreenManager>.Instance.normalMessageIcon;
				break;
			default:
				break;
		}
	}
}
