/*
 * Lists equipment entries as clickable rows in a ScrollRect and tracks which one is selected.
 * Start reads the ScrollRect on the same object, builds one row per entry of objects, and
 * highlights the row at index, so objects has to be filled before Start runs. A row click passes
 * the entry's id to SelectItem, which moves index, recolours the rows and raises
 * onSelectionChanged; CurrentId then reports the selected id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class EquipmentPanelScrollView : MonoBehaviour {
	public delegate void SelectionChanged();

	public event SelectionChanged onSelectionChanged;

	public GameObject itemPrefab;
	public Color highlightedColor;

	ScrollRect scrollRect;

	[HideInInspector]
	public EquipmentDatabase.ED_Object[] objects;
	private int index;
	private List<RectTransform> items = new List<RectTransform>();

	public int CurrentId {
		get {
			// With an empty objects array index stays 0, so this returns -1.
			if(index>=objects.Length)
				return -1;
			return objects[index].id;
		}
	}

	void Start() {
		scrollRect = gameObject.GetComponent<ScrollRect>();

		DrawList();
		UpdateVisuals();
	}

	void DrawList() {
		items.Clear();

		for(int i=0; i<objects.Length; ++i) {
			RectTransform item = Instantiate(itemPrefab).GetComponent<RectTransform>();
			item.transform.SetParent(scrollRect.content);
			// Each row sits its height plus 2 below the previous one; with 40-high rows, row 2 is
			// 84 below the prefab's position.
			item.transform.localPosition = itemPrefab.GetComponent<RectTransform>().localPosition+new Vector3(0, -i*(item.sizeDelta.y+2));
			item.transform.localScale = new Vector3(1,1,1);
			item.transform.GetChild(0).GetComponent<Image>().sprite = objects[i].icon;
			item.GetComponentInChildren<Text>().text = objects[i].name;

			// A per-iteration copy, so each click handler uses its own row and not the final loop
			// value.
			int row = i;
			item.GetComponent<Button>().onClick.AddListener(() => { SelectItem(objects[row].id); });

			items.Add(item);
        }

		scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, objects.Length*(itemPrefab.GetComponent<RectTransform>().sizeDelta.y+2));
    }

	void UpdateVisuals() {
		for(int i=0; i<items.Count; ++i) {
			if(i!=index) {
				items[i].GetComponent<Image>().color = itemPrefab.GetComponent<Image>().color;
			} else {
				items[i].GetComponent<Image>().color = highlightedColor;
			}
		}
    }

	/// <summary>
	/// An id that matches no entry changes nothing and raises no event; with duplicate ids the
	/// first match wins.
	/// </summary>
	public void SelectItem(int id) {
		for(int i=0; i<objects.Length; ++i) {
			if(objects[i].id==id) {
				index = i;
                UpdateVisuals();

				if (onSelectionChanged != null)
					onSelectionChanged();

                break;
            }
        }
    }
}
