/*
 * Shows a long data list in a vertical ScrollRect while creating only enough item objects to fill
 * the viewport plus two, and recycles them as the user scrolls. SetData destroys the old items and
 * calls PrepareDrawing, which sizes the content for every data entry, creates the pool and lays
 * the items into slots 0 upward. On scroll, the listener moves an item that has left the top or
 * bottom edge by one pool length of ids and redraws it from data. Clicks arrive through
 * ItemClicked, and Colorize repaints every pooled item against selectedId.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Manages a vertical list of UI_ListViewItems
/// </summary>

[RequireComponent(typeof(ScrollRect))]
public class UI_ListView : MonoBehaviour {

    public UI_ListViewItem itemPrefab;
    /// <summary>
    /// Pool of live item objects; its Count is the stride by which an item's id jumps when it is
    /// recycled.
    /// </summary>
    List<UI_ListViewItem> items = new List<UI_ListViewItem>();
    public float itemMargin = 2;
    ScrollRect sr;
    RectTransform contentRt;
    float height;
    /// <summary>
    /// Edge thresholds relative to the content, set in PrepareDrawing: an item above min (more than
    /// half an item past the viewport top) or below max (half an item past its bottom) gets
    /// recycled.
    /// </summary>
    float min;
    float max;
    /// <summary>
    /// Data list for list view items, contains only values, be sure that the list is manageable
    /// </summary>
    public List<UI_ListViewItemData> data = new List<UI_ListViewItemData>();
    public bool colorizeSelectedItem = true;
    public bool updateInUpdate;
    float lastNormalizedPos;
    /// <summary>
    /// -1 means no selection; any other value is an index into data.
    /// </summary>
    int selectedId = -1;
    /// <summary>
    /// Local y of slot 0's center, which is half the prefab height plus one margin below the
    /// content top; height 40 and margin 2 give -22.
    /// </summary>
    float startYPos;

    public UI_ListViewItemData SelectedItemData
    {
        get
        {
            if (selectedId < 0)
                return null;
            return data[selectedId];
        }
    }

    public event ItemSelected onItemSelected;

    bool init = false;
    void Awake() {

        // SetData can run before Unity has called Awake, for example on an inactive object, so it
        // calls Awake itself; the flag stops a second call from adding the scroll listener twice.
        if (init)
            return;

        init = true;
        sr = gameObject.GetComponent<ScrollRect>();
        sr.onValueChanged.AddListener((a) =>
        {
            // verticalNormalizedPosition falls from 1 at the top toward 0 at the bottom, so a
            // smaller value than last time means scrolling down, and items gone above the top move
            // to the bottom.
            if (lastNormalizedPos > sr.verticalNormalizedPosition)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // An item is recycled only while the id it would take still exists in data.
                    if (items[i].id + items.Count < data.Count)
                    {
                        if (items[i].rectTransform.localPosition.y + sr.content.localPosition.y > min)
                        {
                            // Jumping by the pool size keeps ids unique across the pool; with 9
                            // items, id 2 becomes 11.
                            items[i].id += items.Count;
                            PlaceItemToId(items[i]);
                            Colorize();
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].id - items.Count >= 0)
                    {
                        if (items[i].rectTransform.localPosition.y + sr.content.localPosition.y < max)
                        {
                            items[i].id -= items.Count;
                            PlaceItemToId(items[i]);
                            Colorize();
                        }
                    }
                }
            }
            lastNormalizedPos = sr.verticalNormalizedPosition;
        });
        startYPos = -itemPrefab.GetComponent<RectTransform>().sizeDelta.y * 0.5f - itemMargin;
    }

    void Update() {
        // Runs the listener's two checks every frame, testing both edges without looking at scroll
        // direction.
        if (updateInUpdate) {
            for (int i = 0; i < items.Count; i++) {
                if (items[i].id + items.Count < data.Count) {
                    if (items[i].rectTransform.localPosition.y + sr.content.localPosition.y > min) {
                        items[i].id += items.Count;
                        PlaceItemToId(items[i]);
                        Colorize();
                    }
                }

                if (items[i].id - items.Count >= 0) {
                    if (items[i].rectTransform.localPosition.y + sr.content.localPosition.y < max) {
                        items[i].id -= items.Count;
                        PlaceItemToId(items[i]);
                        Colorize();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Changes the content of the list or create an empty list
    /// </summary>
    /// <param name="data">use null as parameter to create an empty list</param>
    public void SetData(List<UI_ListViewItemData> data)
    {
        if (!init)
            Awake();
        // A null argument is stored first and then replaced by an empty list, so PrepareDrawing
        // never sees null.
        this.data = data;
        for (int i = items.Count - 1; i >= 0; i--) {
            Destroy(items[i].gameObject);
        }
        items.Clear();
        selectedId = -1;
        if (data == null)
            this.data = new List<UI_ListViewItemData>();

        PrepareDrawing();
    }

    void PrepareDrawing() {
        float backgroundItemHeight = itemPrefab.GetComponent<RectTransform>().rect.height;
        min = backgroundItemHeight * 0.5f;
        max = -sr.viewport.rect.height - backgroundItemHeight * 0.5f;
        // The content height fits every entry, so the scrollbar spans the whole list; 20 entries
        // of height 40 with margin 2 give 2 + 20 * 42 = 842.
        height = itemMargin + data.Count * (backgroundItemHeight + itemMargin);
        sr.content.sizeDelta = new Vector2(sr.content.sizeDelta.x, height);

        // Pool size is the number of whole rows in the viewport plus two for partly visible rows
        // at both edges; viewport 300, item 40 and margin 2 give floor(300 / 42) + 2 = 9, capped
        // at data.Count.
        int count = Mathf.FloorToInt(sr.viewport.rect.height / (itemPrefab.GetComponent<RectTransform>().sizeDelta.y + itemMargin)) + 2;
        int i = 0;
        for (; i < count && i < data.Count; i++) {
            GameObject newItem = Instantiate(itemPrefab.gameObject);
            UI_ListViewItem item = newItem.GetComponent<UI_ListViewItem>();
            item.rectTransform.SetParent(sr.content);
            item.rectTransform.localScale = new Vector3(1, 1, 1);
            items.Add(item);
        }

        // Scrolls back to the top and resets lastNormalizedPos to match, so the first scroll event
        // compares against the top.
        sr.verticalNormalizedPosition = 1;
        lastNormalizedPos = 1;
        UpdateAllItems();
        Colorize();
    }

    /// <summary>
    /// Puts the pooled items into slots 0 to n-1 with the same spacing PlaceItemToId uses, then
    /// sets each id to its slot and sets the back reference that lets clicks reach this list.
    /// </summary>
    void UpdateAllItems() {
        float yPos = startYPos;
        for (int i = 0; i < items.Count; i++) {
            items[i].rectTransform.localPosition = new Vector2(items[i].rectTransform.sizeDelta.x * 0.5f, yPos);

            yPos -= items[i].rectTransform.sizeDelta.y + itemMargin;

            data[i].DrawItem(items[i], items[i].id == selectedId);
            items[i].id = i;
            items[i].listView = this;
        }
    }

    public void ForceDrawAllItems() {
        // Redraws each pooled item from the entry its id points to, without moving it.
        for (int i = 0; i < items.Count; i++) {
            data[items[i].id].DrawItem(items[i], items[i].id == selectedId);
        }
    }

    void PlaceItemToId(UI_ListViewItem item) {
        // Slot y is startYPos minus one row pitch per id; with height 40 and margin 2, id 3 sits
        // at -22 - 3 * 42 = -148.
        item.rectTransform.localPosition = new Vector2(item.rectTransform.sizeDelta.x * 0.5f, startYPos - (item.rectTransform.rect.height + itemMargin) * item.id);
        data[item.id].DrawItem(item, item.id == selectedId);
    }

    public void ItemClicked(int id) {
        // The id comes from the clicked item and indexes data directly, and subscribers receive
        // that entry.
        selectedId = id;
        if (onItemSelected != null)
            onItemSelected(data[id]);
        Colorize();
    }

    void Colorize() {
        // With colorizing off, this returns before the loop, so it neither tints nor redraws
        // items.
        if (!colorizeSelectedItem)
            return;

        for (int i = 0; i < items.Count; i++) {
            if (items[i].id == selectedId)
                items[i].image.color = selectedColor;
            else
                items[i].image.color = defaultColor;
            data[items[i].id].DrawItem(items[i], items[i].id == selectedId);
        }
    }

    public void SelectItem(UI_ListViewItemData data){
        // Entries are matched by reference. null selects index 0, and an entry not in the list
        // leaves the selection unchanged.
        if (data == null){
            selectedId = 0;
            Colorize();
        }
        else {
            for (int i = 0; i < this.data.Count; i++){
                if (data == this.data[i]){
                    selectedId = i;
                    Colorize();
                    break;
                }
            }
        }
    }

    public Color defaultColor;
    public Color selectedColor;

    /// <summary>
    /// Template for data which can be listed in a ListView
    /// </summary>
    public abstract class UI_ListViewItemData {
        /// <summary>
        /// Subclasses fill the given pooled item from their own values; isSelected tells whether
        /// this entry is the selected one.
        /// </summary>
        public abstract void DrawItem(UI_ListViewItem item, bool isSelected);
    }

    public delegate void ItemSelected(UI_ListViewItemData data);
}
