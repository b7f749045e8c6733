/*
 * Holds the icon, name text and attachment button of one equipment list row.
 */
using UnityEngine;
using UnityEngine.UI;
public class EquipmentPanelItem : UI_ListViewItem {
	public Image iconImage;
	public Text nameText;
	public Button attachmentButton;
}
