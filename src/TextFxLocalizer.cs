/*
 * Chooses a TextFx prefab for I2 Localization's current language, instantiates it, and places it
 * at this object's origin with unit local scale; DespawnTextFx destroys the instance last spawned.
 * Languages are matched by substring in a fixed order, so the first listed language that the name
 * contains and whose prefab is assigned wins. English is the fallback both when the language is
 * not registered and when the matching prefab is missing.
 */
using UnityEngine;

public class TextFxLocalizer : MonoBehaviour {

	public GameObject textFxEnglish;
	public GameObject textFxFrench;
	public GameObject textFxSpanish;
	public GameObject textFxPortuguese;
	public GameObject textFxSwedish;
	public GameObject textFxGerman;
	public GameObject textFxJapanese;
	public GameObject textFxItalian;
    public GameObject textFxRussian;

	/// <summary>
	/// Most recent spawn, the only instance DespawnTextFx destroys.
	/// </summary>
	GameObject mySpawnedTextFx;

    Transform myTransform;
	void Awake () {
        // Cached once so SpawnTextFx can parent new instances without looking the transform up
        // again.
        myTransform = transform;
	}
	
	public void SpawnTextFx () {	
        string lang = I2.Loc.LocalizationManager.CurrentLanguage;
        if (  I2.Loc.LocalizationManager.HasLanguage( lang )) {
            // Substring matching lets regional names match, e.g. "English (Canada)" selects the
            // English prefab; German also matches "Deutsch".
            if (lang.Contains("English") && textFxEnglish != null)
                mySpawnedTextFx = Instantiate(textFxEnglish) as GameObject;
            else if (lang.Contains("French") && textFxFrench != null)
                mySpawnedTextFx = Instantiate(textFxFrench) as GameObject;
            else if (lang.Contains("Spanish") && textFxSpanish != null)
                mySpawnedTextFx = Instantiate(textFxSpanish) as GameObject;
            else if (lang.Contains("Portuguese") && textFxPortuguese != null)
                mySpawnedTextFx = Instantiate(textFxPortuguese) as GameObject;
            else if (lang.Contains("Swedish") && textFxSwedish != null)
                mySpawnedTextFx = Instantiate(textFxSwedish) as GameObject;
            else if ((lang.Contains("German") || lang.Contains("Deutsch")) && textFxGerman != null)
                mySpawnedTextFx = Instantiate(textFxGerman) as GameObject;
            else if (lang.Contains("Japanese") && textFxJapanese != null)
                mySpawnedTextFx = Instantiate(textFxJapanese) as GameObject;
            else if (lang.Contains("Italian") && textFxItalian != null)
                mySpawnedTextFx = Instantiate(textFxItalian) as GameObject;
            else if (lang.Contains("Russian") && textFxRussian != null)
                mySpawnedTextFx = Instantiate(textFxRussian) as GameObject;
            else if (textFxEnglish != null)
                mySpawnedTextFx = Instantiate(textFxEnglish) as GameObject;
        }
        else {
            Debug.Log ("No language found. Default to English");
            if (textFxEnglish != null)
                mySpawnedTextFx = Instantiate(textFxEnglish) as GameObject;
        }

		// On a first call this is null only when neither the matched prefab nor the English prefab
		// is assigned.
		if (mySpawnedTextFx == null) {
			Debug.LogError ("ERROR! No default English TextFx found for this page! ");
			return;
		}

		Transform newSpawnTransform = mySpawnedTextFx.transform;

        // This fixes the scaling when the UI gameObject is bigger than 1,1,1 scale
        newSpawnTransform.SetParent(myTransform);
		newSpawnTransform.localScale = Vector3.one; 

		// Centres the effect on this object after reparenting.
		newSpawnTransform.localPosition = Vector3.zero;
	}
	
	public void DespawnTextFx() {		
		Destroy(mySpawnedTextFx);
	}
}
