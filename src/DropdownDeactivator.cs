/*
 * Each frame, while the dropdown's runtime "Dropdown List" child exists, disables the listed
 * option indices and dims their labels. It does this again on every frame, so the greyed-out state
 * also reaches a list that is rebuilt each time the dropdown opens.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownDeactivator : MonoBehaviour
{
    public int[] optionsToDeactivate;
    private Transform dropdownList;

    private void Update()
    {
        if (optionsToDeactivate == null || optionsToDeactivate.Length == 0)
            return;

        dropdownList = this.gameObject.transform.Find("Dropdown List");
        if (dropdownList != null)
        {
            Transform content = dropdownList.Find("Viewport").Find("Content");

            for (int i = 0; i < optionsToDeactivate.Length; i++)
            {
                // Option n sits at Content child n + 1 because child 0 is not counted as an
                // option. Indices past the last child are skipped, so option 4 with only 4
                // children is ignored.
                if (optionsToDeactivate[i] + 1 < content.childCount)
                {
                    content.GetChild(optionsToDeactivate[i] + 1).GetComponent<Toggle>().interactable = false;
                    content.GetChild(optionsToDeactivate[i] + 1).GetComponentInChildren<Text>().GetComponent<CanvasRenderer>().SetAlpha(0.5f);
                }
            }
        }
    }
}
