/*
 * Only in demo builds, when the dropdown's "Dropdown List" appears, this disables the listed
 * options, dims their labels and covers each one with a lock image that has a tooltip. The added
 * flag makes this happen once for each list instance rather than every frame, so overlays are not
 * stacked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownLockInBeta : MonoBehaviour
{
    public int[] optionsToDeactivate;
    private Transform dropdownList;

    private bool added;

    private void Update()
    {
        // Outside the demo, or with nothing to lock, the component does nothing at all.
        if (!Version.isDemo || optionsToDeactivate == null || optionsToDeactivate.Length == 0)
            return;

        // Once the list is closed and destroyed, the reference compares as null again. Clearing
        // added then lets the next list that opens get its overlays.
        if (dropdownList == null)
        {
            dropdownList = this.gameObject.transform.Find("Dropdown List");
            added = false;
        }

        if (!added && dropdownList != null)
        {
            Transform content = dropdownList.Find("Viewport").Find("Content");

            for (int i = 0; i < optionsToDeactivate.Length; i++)
            {
                if (optionsToDeactivate[i] + 1 < content.childCount)
                {
                    content.GetChild(optionsToDeactivate[i] + 1).GetComponent<Toggle>().interactable = false;
                    content.GetChild(optionsToDeactivate[i] + 1).GetComponentInChildren<Text>().GetComponent<CanvasRenderer>().SetAlpha(0.5f);

                    // The overlay is parented to the option's item and stretched with zero
                    // offsets, so it covers the whole row. It uses the sprite and tint that
                    // Version provides.
                    GameObject imageObject = new GameObject("DemoLocked");
                    RectTransform rectTransform = imageObject.AddComponent<RectTransform>();
                    imageObject.transform.SetParent(content.GetChild(optionsToDeactivate[i] + 1));
                    rectTransform.localScale = Vector3.one;
                    imageObject.AddComponent<Image>().sprite = Version.BetaLockedSprite;
                    imageObject.GetComponent<Image>().preserveAspect = true;
                    imageObject.GetComponent<Image>().color = Version.betaLockedColor;
                    // Set anchors to cover the full size of the parent
                    rectTransform.anchorMin = new Vector2(0f, 0f);
                    rectTransform.anchorMax = new Vector2(1f, 1f);
                    rectTransform.offsetMin = new Vector2(0, 0);
                    rectTransform.offsetMax = new Vector2(0, 0);

                    imageObject.AddComponent<TextTooltip>().text = "This is locked in the demo version!";
                }
            }

            // This is set even when no index was in range, so a list is processed at most once.
            added = true;
        }
    }
}
