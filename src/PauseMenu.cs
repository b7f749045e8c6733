using System;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    public delegate void StateChanged(bool isOn);


    public GameObject background;
    public Button[] buttons;
    public event StateChanged onChanged;

    static PauseMenu instance;
    public static PauseMenu Instance => instance;
    public bool isActive => background.activeInHierarchy;

    void Awake()
    {
        // The last PauseMenu to wake becomes the instance.
        instance = this;
        DontDestroyOnLoad(gameObject);
        gameObject.transform.position = Vector3.zero;
        background.SetActive(false);
    }
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ShowHide();
        }
    }
    public void ShowHide()
    {
        // Closing ignores GameManager.AllowPauseMenu, so an open menu can always be dismissed.
        if (background.activeInHierarchy)
        {
            background.SetActive(false);
            // Listeners hear the change after the time scale is set, so they may set their own.
            TimeController.Instance.SetTimeScale(1f);
            if (onChanged != null) onChanged(false);

        }
        else
        {
            if (GameManager.AllowPauseMenu)
            {
                background.SetActive(true);
                if (onChanged != null) onChanged(true);
                TimeController.Instance.SetTimeScale(0);
            }

        }

    }

    /// <summary>
    /// Array is the amount of buttons, Text is the Button text and Action is what to do when the user clicks on the button
    /// </summary>
    public void Init(Tuple<string, Action>[] data)
    {
        //Check to see if there is enough blank buttons
        if(data.Length > buttons.Length)
        {
            print("Not enough buttons to init pause menu");
            // Too many entries leaves every button as it was.
            return;
        }
        //Set up buttons depending on amount put in
        for(int i = 0; i < buttons.Length;i++)
        {
            if (i < data.Length)
            {
                buttons[i].gameObject.SetActive(true);
                //set text of button
                buttons[i].GetComponentInChildren<Text>().text = data[i].item1;
                //Remove any previous button on click texts
                buttons[i].onClick.RemoveAllListeners();
                //Capture action and add listner
                Action action = data[i].item2;
                    // The action is copied to a local first so the lambda does not capture the
                    // loop counter, which would equal buttons.Length by the time of the click.
                    buttons[i].onClick.AddListener(() =>
                {
                    action();
                    // A button can only be clicked while the menu is open, so this always closes
                    // it and restores the time scale.
                    ShowHide();
                });
            }

            else
            {
                buttons[i].gameObject.SetActive(false);
            }
        }

    }
}
