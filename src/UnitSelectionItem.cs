/*
 * List row view for one unit: its name, its red and blue counts, and plus and minus buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitSelectionItem : UI_ListViewItem
{
    public Text nameText;
    public Button redMinusButton;
    public Button redPlusButton;
    public Text redText;
    public Button blueMinusButton;
    public Button bluePlusButton;
    public Text blueText;
}
