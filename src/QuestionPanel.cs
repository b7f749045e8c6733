/*
 * Shows a single two-button question dialog through a static Instance, and each button runs its
 * given action and then hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestionPanel : MonoBehaviour {

    public Text headerText;
    public Text informationText;
    public Button button1;
    public Button button2;
    private Text button1Text;
    private Text button2Text;

    private static QuestionPanel instance;

    public static QuestionPanel Instance { get { return instance; } }

    private void Awake() {
        // Instance is set only once Awake runs, and after that the panel hides itself until Show
        // is called.
        instance = this;

        button1Text = button1.GetComponentInChildren<Text>();
        button2Text = button2.GetComponentInChildren<Text>();

        gameObject.SetActive(false);
    }

    public void Show(string header, string information, string button1Text, string button2Text, Action button1Action, Action button2Action) {
        headerText.text = header;
        informationText.text = information;

        // The parameters share the label fields' names, so this. selects the fields.
        this.button1Text.text = button1Text;
        this.button2Text.text = button2Text;

        // Removing the old listeners keeps a button from also running the action of an earlier
        // Show. Both actions are called directly, so neither may be null.
        button1.onClick.RemoveAllListeners();
        button1.onClick.AddListener(() => {
            button1Action();
            gameObject.SetActive(false);
        });

        button2.onClick.RemoveAllListeners();
        button2.onClick.AddListener(() => {
            button2Action();
            gameObject.SetActive(false);
        });

        gameObject.SetActive(true);
    }
}
