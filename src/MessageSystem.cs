/*
 * Drives a single on-screen message banner: Awake registers the instance as Instance and hides it,
 * and ShowMessage sets the text and shows it through the CanvasGroup alpha.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class MessageSystem : MonoBehaviour
{
    static MessageSystem instance;
    public static MessageSystem Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        textComponent = gameObject.GetComponentInChildren<Text>();
        groupComponent = gameObject.GetComponent<CanvasGroup>();
        Hide();
    }

    Text textComponent;

    CanvasGroup groupComponent;

    public void ShowMessage(string message, float time = 3)
    {
        // Cancels any pending hide, so a second message shown at 2 s with time 3 stays until 5 s
        // rather than vanishing at 3 s.
        CancelInvoke("Hide");
        textComponent.text = message;
        groupComponent.alpha = 1;
        Invoke("Hide", time);
    }

    void Hide()
    {
        groupComponent.alpha = 0;
    }
}
