/*
 * Types a stored string into the attached Text one character every interval seconds, through a
 * coroutine started in Start when playAtStart is set or later by Play.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UI_DelayedText : MonoBehaviour {
    [Multiline(10)]
    public string text;
    public bool playAtStart;
    public float interval = 0.1f;
    Text textComponent;
	// Use this for initialization
	void Start () {
        textComponent = gameObject.GetComponent<Text>();
        if (playAtStart) {
            StartCoroutine(Fill());
        }
	}

    public void Play () {
        StartCoroutine(Fill());
    }

    IEnumerator Fill () {
        for(int i = 0;i < text.Length;i++) {
            // Appends to whatever the Text already shows.
            textComponent.text += text[i];
            yield return new WaitForSeconds(interval);
        }
    }
}
