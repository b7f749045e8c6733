/*
 * Stores one file browser row's path and, on click, either lists that folder or passes the file to
 * the browser.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_FileBrowserItem : MonoBehaviour, IPointerClickHandler {

    public string path;
    public bool isFile;
    Color defaultColor;

    static readonly Color highlightedColor;

    // Use this for initialization
    void Start ()
    {
        defaultColor = gameObject.GetComponent<Image>().color;
    }

    public void OnPointerClick(PointerEventData data)
    {

        if (!isFile)
        {
            // The first UI_FileBrowser found handles the click, and OpenFile acts only in open
            // mode.
            FindObjectOfType<UI_FileBrowser>().browseDown(path);
        } else {
            FindObjectOfType<UI_FileBrowser>().OpenFile(path);
        }
    }
}
