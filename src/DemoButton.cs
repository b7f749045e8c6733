/*
 * In demo builds, disables the sibling Button and lays a lock image with a tooltip over it;
 * otherwise does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class DemoButton : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		if(Version.isDemo) {
            this.gameObject.GetComponent<Button>().interactable = false;

            GameObject go = new GameObject("DemoLocked");
            RectTransform transform = go.AddComponent<RectTransform>();
            // SetParent can change the local scale, so it is reset to one afterwards.
            go.transform.SetParent(this.gameObject.transform);
            transform.localScale = Vector3.one;

            go.AddComponent<Image>().sprite = Version.BetaLockedSprite;
            go.GetComponent<Image>().preserveAspect = true;
            go.GetComponent<Image>().color = Version.betaLockedColor;

            // Full anchors with zero offsets stretch the lock over the button's whole rect.
            transform.anchorMin = new Vector2(0f, 0f);
            transform.anchorMax = new Vector2(1f, 1f);
            transform.offsetMin = new Vector2(0f, 0f);
            transform.offsetMax = new Vector2(0f, 0f);

            go.AddComponent<TextTooltip>().text = "This is locked in the demo version!";
		}
	}
}
