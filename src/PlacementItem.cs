/*
 * Holds the icon, name and description texts of one placement list row.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlacementItem : UI_ListViewItem
{
    public Image iconImage;
    public Text nameText;
    public Text descriptionText;
}
