/*
 * Hides the rows of a scrolling list while their pivot lies outside the vertical extent of this
 * RectTransform, and shows them again when they come back. Awake records the lowest and highest
 * world-space corner y. The callback given to SuperInvoke collects the children of the first child
 * and widens that range. Update then toggles each collected row every frame.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class HighPerformanceMask : MonoBehaviour {
	RectTransform rt;
	float min, max;
	List<RectTransform> items = new List<RectTransform>();
	List<CanvasRenderer> itemRenderer = new List<CanvasRenderer>();
	Vector3[] corners = new Vector3[4];

	void Awake() {
		rt = gameObject.GetComponent<RectTransform>();

		rt.GetWorldCorners(corners);
		min = corners[0].y;
		max = min;

		for(int i=1; i<corners.Length; ++i) {
			if(corners[i].y<min)
				min=corners[i].y;
			if(corners[i].y>max)
				max=corners[i].y;
		}
    }

	void Start() {
		this.SuperInvoke(() => {
			for(int i=0; i<gameObject.transform.GetChild(0).childCount; ++i) {
				items.Add(gameObject.transform.GetChild(0).GetChild(i) as RectTransform);
				itemRenderer.Add(gameObject.transform.GetChild(0).GetChild(i).GetComponent<CanvasRenderer>());
            }

			if(items!=null && items.Count>0) {
				// Widening by half the first row's height keeps a row active while part of it is
				// still inside; corners at y 100 and 500 with a 40-high row give 80 to 520.
				min -= items[0].rect.height*0.5f;
				max += items[0].rect.height*0.5f;
			}
		}, 0.25f, false);
    }

    // Update is called once per frame
    void Update () {
		// Until the SuperInvoke callback has run, items is empty and nothing is toggled.
		for(int i=0; i<items.Count; ++i) {
			if(items[i].position.y<min || items[i].position.y>max) {
				if(items[i].gameObject.activeInHierarchy)
					items[i].gameObject.SetActive(false);
			} else {
				if(!items[i].gameObject.activeInHierarchy)
					items[i].gameObject.SetActive(true);
            }
        }
	}
}
