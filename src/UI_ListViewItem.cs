using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Abstract script for a listviewitem which needs to be used to draw the data in the listview
/// </summary>
public abstract class UI_ListViewItem : MonoBehaviour, IPointerClickHandler {

    /// <summary>
    /// The list view sets this when it lays the row out.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// reference to the parent listview of the item
    /// </summary>
    public UI_ListView listView;
    /// <summary>
    /// This is an index into the list view's data list, and it changes as the row is recycled.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// represents the data array in the listview
    /// </summary>
    public int id;
    [HideInInspector]
    public RectTransform rectTransform;
    [HideInInspector]
    public Image image;
    [HideInInspector]
    /// <summary>
    /// Use this to prevent request on click events
    /// </summary>
    public bool deactivated = false;

	/// <summary>
	/// The references are cached here because the list view reads rectTransform and image right
	/// after instantiation.
	/// </summary>
	void Awake () {
        rectTransform = gameObject.GetComponent<RectTransform>();
        image = gameObject.GetComponent<Image>();
	}

    /// <summary>
    /// A deactivated row ignores clicks, so it never changes the selection.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData){
        if (deactivated)
            return;

        listView.ItemClicked(id);
    }
}
