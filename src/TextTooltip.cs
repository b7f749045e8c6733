/*
 * Shows a shared tooltip with this element's text and position while the pointer is over it, and
 * hides it on exit. The pointer handlers use the Tooltip instance that Start caches.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    [TextArea(5, 7)]
    public string text;
    public TooltipPosition position;
    public float width;

    private Tooltip tooltip;

    public enum TooltipPosition {
        Free,
        Top,
        Right,
        Left,
        Down,
        RightFromParent,
        LeftFromParent,
        DownFromParent
    }

	void Start () {
        tooltip = Tooltip.instance;
	}
	
    public void OnPointerEnter(PointerEventData eventData)
    {
        tooltip.setText(text);
        tooltip.setTooltipPosition(position, GetComponent<RectTransform>());
        // Zero is the "not set" value: it skips setCustomWidth, so no custom width is applied.
        if (width != 0)
        {
            tooltip.setCustomWidth(width);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tooltip.hideTooltip();
    }
}
