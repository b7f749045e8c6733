/*
 * Keeps one shared tooltip panel that follows the mouse or sits beside a target UI element. Awake
 * publishes it through the static instance, and Start records the starting parent, hides the panel
 * and caches the root Canvas and its own RectTransform for Update. The setters store their input
 * and call Update at once so the layout changes in the same frame. Update then keeps repositioning
 * the panel every frame while the child text is active. hideTooltip resets mode and width so the
 * next showing starts from Free.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour {

    public Text childText;
    TextTooltip.TooltipPosition position = TextTooltip.TooltipPosition.Free;
    RectTransform targetObject;
    /// <summary>
    /// Target modes reparent the panel beside the target, so Free mode moves it back here before
    /// positioning it with canvas-space mouse coordinates.
    /// </summary>
    Transform originalParent;
    GameObject canvas;
    RectTransform rt;
    public static Tooltip instance;
    Color32 defaultColor = new Color32(60, 60, 60, 200);
    float customWidth = 200;

	void Awake () {
        instance = this;
	}
	
	// Use this for initialization
	void Start () {
        originalParent = gameObject.transform.parent;
        hideTooltip();
        canvas = gameObject.transform.root.GetComponent<Canvas>().gameObject;
        rt = gameObject.GetComponent<RectTransform>();
    }
    void Update () {
        if(!childText.gameObject.activeInHierarchy) { return; }

        // Turns the screen position into the canvas's local units by subtracting the canvas
        // position and dividing by its x scale. Example: mouse at (1160, 540), canvas at (960,
        // 540) and scale 0.5 give (400, 0).
        Vector3 mousePos = Input.mousePosition - canvas.GetComponent<RectTransform>().localPosition;
        mousePos = mousePos / canvas.GetComponent<RectTransform>().localScale.x;

        switch (position) {
            case TextTooltip.TooltipPosition.Free:
                gameObject.transform.SetParent(originalParent);
                rt.sizeDelta = preferedSize();
                float height = rt.sizeDelta.y;
            rt.localPosition = new Vector3(mousePos.x, mousePos.y - (height / 2) * 1.1f, -1);
                break;

            case TextTooltip.TooltipPosition.Top:
                // Target modes share the target's parent so local positions compare directly, and
                // the offset is half of each height so the edges touch. Example: a target at y 0
                // with height 40 and a panel 20 high give y = 0 + 10 + 20 = 30.
                gameObject.transform.SetParent(targetObject.parent);
                rt.sizeDelta = new Vector2(targetObject.sizeDelta.x, childText.preferredHeight);
                rt.localPosition = new Vector2(targetObject.localPosition.x, targetObject.localPosition.y + (rt.sizeDelta.y * 0.5f + targetObject.sizeDelta.y * 0.5f));
                break;
            case TextTooltip.TooltipPosition.Right:
                gameObject.transform.SetParent(targetObject.parent);
                rt.sizeDelta = new Vector2(childText.preferredWidth, targetObject.sizeDelta.y);
                rt.localPosition = new Vector2(targetObject.localPosition.x + (rt.sizeDelta.x * 0.5f + targetObject.sizeDelta.x * 0.5f), targetObject.localPosition.y);
                break;
            case TextTooltip.TooltipPosition.Left:
                gameObject.transform.SetParent(targetObject.parent);
                rt.sizeDelta = new Vector2(childText.preferredWidth, targetObject.sizeDelta.y);
                rt.localPosition = new Vector2(targetObject.localPosition.x - (rt.sizeDelta.x * 0.5f + targetObject.sizeDelta.x * 0.5f), targetObject.localPosition.y);
                break;
            case TextTooltip.TooltipPosition.Down:
                gameObject.transform.SetParent(targetObject.parent);
                rt.sizeDelta = new Vector2(targetObject.sizeDelta.x, childText.preferredHeight);
                rt.localPosition = new Vector2(targetObject.localPosition.x, targetObject.localPosition.y - (rt.sizeDelta.y * 0.5f + targetObject.sizeDelta.y * 0.5f));
                break;
            case TextTooltip.TooltipPosition.RightFromParent:
                // The FromParent modes sit beside the target's parent instead, using the parent's
                // position and size, while height and y still come from the target.
                gameObject.transform.SetParent(targetObject.parent.parent);
                rt.sizeDelta = new Vector2(childText.preferredWidth, targetObject.sizeDelta.y);
                rt.localPosition = new Vector2(targetObject.parent.localPosition.x + (rt.sizeDelta.x * 0.5f + targetObject.parent.GetComponent<RectTransform>().sizeDelta.x * 0.5f), targetObject.localPosition.y);
                break;
            case TextTooltip.TooltipPosition.LeftFromParent:
                gameObject.transform.SetParent(targetObject.parent.parent);
                rt.sizeDelta = new Vector2(childText.preferredWidth, targetObject.sizeDelta.y);
                rt.localPosition = new Vector2(targetObject.parent.localPosition.x - (rt.sizeDelta.x * 0.5f + targetObject.parent.GetComponent<RectTransform>().sizeDelta.x * 0.5f), targetObject.localPosition.y);
                break;
            case TextTooltip.TooltipPosition.DownFromParent:
                gameObject.transform.SetParent(targetObject.parent.parent);
                rt.sizeDelta = new Vector2(targetObject.parent.GetComponent<RectTransform>().sizeDelta.x, childText.preferredHeight);
                rt.localPosition = new Vector2(targetObject.parent.localPosition.x, targetObject.parent.localPosition.y - (rt.sizeDelta.y * 0.5f + targetObject.parent.GetComponent<RectTransform>().sizeDelta.y * 0.5f));
                break;

        }
        // Only Free mode is kept inside the canvas: min and max are the pivot positions where the
        // panel's edges meet the canvas's. Example: canvas rect min (−960, −540) and panel rect
        // min (−100, −50) give a lowest position of (−860, −490).
        if(position == TextTooltip.TooltipPosition.Free) {
            Vector3 clampedPosition = rt.localPosition;
            Vector3 min = (canvas.GetComponent<RectTransform>().rect.min - rt.rect.min);
            Vector3 max = (canvas.GetComponent<RectTransform>().rect.max - rt.rect.max);

            clampedPosition.x = Mathp.Clamp(rt.localPosition.x, min.x, max.x);
            clampedPosition.y = Mathp.Clamp(rt.localPosition.y, min.y, max.y);
            rt.localPosition = clampedPosition;
        }
    }

    /// <summary>
    /// Width starts at 250, or at customWidth when that is above 200, then drops to the text's
    /// preferred width if that is under customWidth; height is always the text's. Example: with the
    /// default 200, text 180 wide gives 180, but text 220 wide gives 250.
    /// </summary>
    Vector2 preferedSize () {
        Vector2 ret = new Vector2(250,200);
        if (customWidth > 200) {
            ret = new Vector2(customWidth, 200);
        }
        if(childText.preferredWidth < customWidth) {
            ret.x = childText.preferredWidth;
        }
        ret.y = childText.preferredHeight;
        return ret;
    }

    public void setText(string text) {
        gameObject.GetComponent<Image>().color = defaultColor;
        childText.gameObject.SetActive(true);
        childText.text = text;
        Update();
    }

    public void setTooltipPosition(TextTooltip.TooltipPosition position, RectTransform targetObject) {
        this.position = position;
        this.targetObject = targetObject;
        Update();
    }

    public void setCustomWidth(float width) {
        customWidth = width;
        if( width < 200) {
            customWidth = 200;
        }
        Update();
    }

    /// <summary>
    /// Hides by making the background transparent and deactivating only the text, so this component
    /// stays active and Update just returns early until setText turns the text back on.
    /// </summary>
    public void hideTooltip () {
        gameObject.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        position = TextTooltip.TooltipPosition.Free;
        childText.gameObject.SetActive(false);
        customWidth = 200;
    }
}
