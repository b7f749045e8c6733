/*
 * Holds the UI references of one row in the custom unit list, which CustomUnitItemData.DrawItem
 * fills and wires.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomUnitItem : UI_ListViewItem {
    public Image iconImage;
    public Text nameText;
    public Text descriptionText;
    public Button overwriteButton;
    public Button loadButton;
    public Button deleteButton;
}
