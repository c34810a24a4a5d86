/*
 * Runs the news screen. ShowNewsScreen either opens the panel and builds one MessageEntryItem row
 * per downloaded message, or closes both panels and destroys the rows. The first row is pressed
 * automatically so its date, title and body fill the detail panel through SetMessage, which rows
 * also call when tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class NewsScreenManager : Singleton<NewsScreenManager>
{
    public GameObject newsPanel;
    public GameObject messageDisplayBox;
    public GameObject loadedMessagesGrid;
    public GameObject messagePanel;
    public GameObject newsMessageInfoBarPrefab;
    public Text messageDate;
    public Text messageTitle;
    public Text messageBody;

    [HeaderAttribute("Message Icons")]
    public Sprite normalMessageIcon;
    public Sprite newFeatureMessageIcon;
    public Sprite giftMessageIcon;

    /// <summary>
    /// Rows created by the last PopulateMessagesList call; ClearNewsMessageList destroys them.
    /// </summary>
    private List<GameObject> newsMessageList;

    void Start()
    {
        newsPanel.SetActive(false);
        messagePanel.SetActive(false);
    }

    public void CloseNewsScreen()
    {
        ShowNewsScreen(false, null);
    }

    public void ShowNewsScreen(bool _show, NewsMessage[] _newsMessages)
    {
        if (_show)
        {
            newsPanel.SetActive(_show);
            PopulateMessagesList(_newsMessages);
        }
        else
        {
            newsPanel.SetActive(_show);
            // Closing also hides the detail panel until a row fills it again.
            messagePanel.SetActive(_show);
            ClearNewsMessageList();
        }
    }

    public void PopulateMessagesList(NewsMessage[] _newsMessages)
    {
        // Rows are built only while the news panel is active, so a list arriving after the screen
        // closed is dropped.
        if (newsPanel.activeSelf)
        {
            // A null or empty list shows an auto-hiding notice instead of rows.
            if (_newsMessages == null || _newsMessages.Length <= 0)
            {
                // loading without news messages, showing error to client
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "No News Messages, please check again later.", true);
                Debug.LogWarning("No News Messages downloaded");
            }
            else
            {
                //Create Message Gameobjects and populate the grid
                newsMessageList = new List<GameObject>();
                for (int i = 0; i < _newsMessages.Length; i++)
                {
                    GameObject newMessageGO = Instantiate(newsMessageInfoBarPrefab);
                    newMessageGO.transform.SetParent(loadedMessagesGrid.transform, false);
                    newMessageGO.GetComponent<MessageEntryItem>().SetDate(_newsMessages[i].date);
                    newMessageGO.GetComponent<MessageEntryItem>().SetTitle(_newsMessages[i].title);
                    newMessageGO.GetComponent<MessageEntryItem>().SetMessageBody(_newsMessages[i].messageBody);
                    newsMessageList.Add(newMessageGO);

                    //Show the first message entry
                    if (i == 0)
                    {
                        // Fills the detail panel with the first message, as a tap would.
                        newMessageGO.GetComponent<MessageEntryItem>().MessagePressed();
                    }
                }
            }
        }

        // The loading overlay is closed in every case, even when no rows were built.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
    }

    public void ClearNewsMessageList()
    {
        if (newsMessageList != null)
        {
            if (newsMessageList.Count > 0)
            {
                foreach (GameObject newsMessage in newsMessageList)
                {
                    Destroy(newsMessage);
                }
                newsMessageList.Clear();
            }
        }
    }

    public void SetMessage(string _date, string _title, string _message)
    {
        messagePanel.SetActive(true);
        messageDate.text = _date;
        messageTitle.text = _title;
        messageBody.text = _message;
    }
}
