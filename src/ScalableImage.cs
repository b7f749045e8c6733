/*
 * Grows a UI element toward expandedScale while the pointer is over it and eases it back to its
 * starting scale afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScalableImage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    float workTimer;
    public float expandedScale = 2f;
    float originalScale = 1;
    float targetScale = 1;

    void Awake() {
        originalScale = gameObject.transform.localScale.x;
    }
    
    void Update() {
        // workTimer limits how long easing runs: 120 seconds after entering, 3 after leaving.
        if(workTimer <= 0)
            return;
        workTimer -= Time.deltaTime;
        // Each frame closes a deltaTime*5 share of the gap, about 8% at 60 frames per second.
        gameObject.transform.localScale = Vector3.Lerp(gameObject.transform.localScale, new Vector3(targetScale, targetScale, targetScale), Time.deltaTime * 5f);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        targetScale = expandedScale;

        // Moving the parent last makes it draw over its siblings, so the grown image is not
        // covered.
        gameObject.transform.parent.SetAsLastSibling();

        workTimer = 120;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetScale = originalScale;

        workTimer = 3;
    }
}
