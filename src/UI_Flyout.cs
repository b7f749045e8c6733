/*
 * Slides this panel between defaultPosition and hiddenPosition with per-frame Lerp coroutines and
 * changes which button is visible once a slide ends. The wiring is crossed: flyInButton's click
 * calls flyOut and flyOutButton's click calls flyIn. Both public methods stop any running slide
 * before starting theirs, so only one moves the panel at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UI_Flyout : MonoBehaviour {

    /// <summary>
    /// Fraction of the remaining distance covered per second. At 60 frames and speed 5, each frame
    /// closes about 8%, so the panel slows as it nears the target.
    /// </summary>
    public float speed = 5;
    public Vector2 defaultPosition;
    public Vector2 hiddenPosition;
    public Button flyOutButton;
    public Button flyInButton;

    public bool dontHideFlyOutButton;
    public bool dontHideFlyInButton;

    Coroutine flyInRoutine;
    Coroutine flyOutRoutine;

	// Use this for initialization
	void Start () {
        if(flyInButton != null) {
            flyInButton.onClick.AddListener(flyOut);
        }
        if(flyOutButton != null) {
            flyOutButton.onClick.AddListener(flyIn);
        }
        // Hidden at start unless dontHideFlyInButton is set; the end of each slide shows or hides
        // it after that.
        if (!dontHideFlyInButton && flyInButton != null) {
            flyInButton.gameObject.SetActive(false);
        }
    }

    public void flyIn () {
        if(flyInRoutine != null) {
            StopCoroutine(flyInRoutine);
        }
        if(flyOutRoutine != null) {
            StopCoroutine(flyOutRoutine);
        }
        flyInRoutine = StartCoroutine(flyInSmooth());
    }

    public void flyOut () {
        if (flyInRoutine != null) {
            StopCoroutine(flyInRoutine);
        }
        if (flyOutRoutine != null) {
            StopCoroutine(flyOutRoutine);
        }
        flyOutRoutine = StartCoroutine(flyOutSmooth());
    }

    IEnumerator flyInSmooth () {
        // The loop ends within 3 units of the target and then snaps there, because Lerp alone only
        // approaches the target.
        while(Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.x - defaultPosition.x) > 3 || Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.y - defaultPosition.y) > 3) {
            gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(gameObject.GetComponent<RectTransform>().anchoredPosition, defaultPosition, Time.deltaTime * speed);
            yield return null;
        }
        gameObject.GetComponent<RectTransform>().anchoredPosition = defaultPosition;
        // Unless dontHideFlyOutButton is set, the button that brought the panel in is hidden.
        if (!dontHideFlyOutButton && flyOutButton != null) {
            flyOutButton.gameObject.SetActive(false);
        }
        // The fly-in button is shown once the panel is in, so the panel can be closed.
        if (flyInButton != null) {
            flyInButton.gameObject.SetActive(true);
        }
    }

    IEnumerator flyOutSmooth () {
        // Mirrors flyInSmooth toward hiddenPosition with the same 3-unit stop, then shows
        // flyOutButton and hides flyInButton unless its flag keeps it visible.
        while (Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.x - hiddenPosition.x) > 3 || Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.y - hiddenPosition.y) > 3) {
            gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(gameObject.GetComponent<RectTransform>().anchoredPosition, hiddenPosition, Time.deltaTime * speed);
            yield return null;
        }
        gameObject.GetComponent<RectTransform>().anchoredPosition = hiddenPosition;
        if (!dontHideFlyInButton && flyInButton != null) {
            flyInButton.gameObject.SetActive(false);
        }
        if (flyOutButton != null) {
            flyOutButton.gameObject.SetActive(true);
        }
    }
}
