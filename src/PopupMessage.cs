/*
 * Shows or hides a text popup through Animator triggers; both triggers are reset first so an older
 * pending one cannot fire after the newer request.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupMessage : MonoBehaviour {
    Animator a;
    public Text txt;

    private float defaultDuration = 2.0f;

    public void DisplayMessage(string message) {
        DisplayMessage(message, defaultDuration);
    }

    public void DisplayMessage(string message, float seconds) {
        txt.text = message;
        a.ResetTrigger("Show");
        a.ResetTrigger("Hide");
        a.SetTrigger("Show");
    }
    // Use this for initialization
    void Start () {
        a = GetComponent<Animator>();
    }
	
    public void HideMessage() {
        a.ResetTrigger("Show");
        a.ResetTrigger("Hide");
        a.SetTrigger("Hide");
    }
}
