/*
 * Opens url when clicked and shows the underline text only while the cursor hovers.
 */
using UnityEngine;

public class TextURL : MonoBehaviour {

    public string url;
    public GUIText underline;

	void OnMouseDown () {
		Application.OpenURL(url);
	}

    void OnMouseOver() {
        underline.enabled = true;
    }

    void OnMouseExit() {
        underline.enabled = false;
    }
}
