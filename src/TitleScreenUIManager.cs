/*
 * Holds title panel and image references; the start handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenUIManager : Singleton<TitleScreenUIManager> {
	public GameObject titlePanel;
	public Image titleScreenImage;

	public void TitleScreenStartButtonPressed () {		 
	}
}
