using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the editor's placement list: a unit of one side or an object.
/// </summary>
public class PlacementItemData : UI_ListView.UI_ListViewItemData
{
    public int unitId;
    public Unit.UnitType type;
    public bool isObject;
    public string description;
    public string name;
    public Sprite icon;
    /// <summary>
    /// True for entries not allowed in the demo; they are drawn locked.
    /// </summary>
    public bool notInDemo;

    public PlacementItemData(int unitId, Unit.UnitType type, bool isObject, string description, string name, Sprite icon, bool notInDemo)
    {
        this.unitId = unitId;
        this.type = type;
        this.isObject = isObject;
        this.description = description;
        this.name = name;
        this.icon = icon;
        this.notInDemo = notInDemo;
    }

    /// <summary>
    /// Maps the entry to a PlacementItem row. A reused row may have been locked for another
    /// entry, so the lock is reset on every redraw.
    /// </summary>
    public override void DrawItem(UI_ListViewItem item, bool isSelected)
    {
        ((PlacementItem)item).iconImage.sprite = icon;
        ((PlacementItem)item).nameText.text = name;
        ((PlacementItem)item).descriptionText.text = description;

        item.deactivated = false;
        if (Version.isDemo && item.transform.Find("DemoLocked") != null) { Object.Destroy(item.transform.Find("DemoLocked").gameObject); }
        if (Version.isDemo && notInDemo)
        {
            GameObject lockItem = new GameObject("DemoLocked");
            RectTransform lockTransform = lockItem.AddComponent<RectTransform>();
            lockTransform.SetParent(item.transform); lockTransform.localScale = Vector3.one;

            lockItem.AddComponent<Image>().sprite = Version.BetaLockedSmallSprite;
            lockItem.GetComponent<Image>().preserveAspect = true;
            lockItem.GetComponent<Image>().color = Version.betaLockedColor;

            // The anchors and zero offsets stretch the lock overlay over the whole row.
            lockTransform.anchorMin = new Vector2(0.0f, 0.0f);
            lockTransform.anchorMax = new Vector2(1.0f, 1.0f);
            lockTransform.offsetMin = new Vector2(0.0f, 0.0f);
            lockTransform.offsetMax = new Vector2(0.0f, 0.0f);

            lockItem.AddComponent<TextTooltip>().text = "This is locked in the demo version!";
            item.deactivated = true;
        }
    }
}
