using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
//used for additive audio effects, can use regular openScreen to prefs + click if defined in prefs...
public class PlayAudioOnClick : MonoBehaviour {

    [AudioEffect]
    public string effectName;

    /// <summary>
    /// Adds the listener once in Awake; RequireComponent ensures a Button exists.
    /// </summary>
    private void Awake() {
        Button b = GetComponent<Button>();
        if (b != null) {
            b.onClick.AddListener(OnClick);
        }
    }

    private void OnClick() {
        // An empty effect name makes the click silent.
        if (!string.IsNullOrEmpty(effectName)) {
            SingletonPersistent<AudioManager>.Instance.PlayAudioEffect(effectName);
        }
    }
}
