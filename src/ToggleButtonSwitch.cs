using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of buttons of which one is selected, like tabs. Clicking a button selects it;
/// onValueChanged is raised only when the selection changes.
/// </summary>
public class ToggleButtonSwitch : MonoBehaviour
{
    public Button[] buttons;
    public Color selectedColor;
    public Color defaultColor;

    /// <summary>
    /// When set, Start leaves the buttons' colours as they are instead of drawing the selection.
    /// </summary>
    public bool dontAutoSet = false;

    public event Action onValueChanged;

    private int selectedIndex = 0;

    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
        set
        {
            if (selectedIndex == value)
            {
                return;
            }
            selectedIndex = value;
            DrawButtons();
            if (onValueChanged != null)
            {
                onValueChanged();
            }
        }
    }

    private void Start()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // Each closure keeps its own index.
            int index = i;
            buttons[i].onClick.AddListener(delegate
            {
                SelectedIndex = index;
            });
        }
        if (!dontAutoSet)
        {
            DrawButtons();
        }
    }

    private void DrawButtons()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].targetGraphic != null)
            {
                buttons[i].targetGraphic.color = i == selectedIndex ? selectedColor : defaultColor;
            }
        }
    }
}
