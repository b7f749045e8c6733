/*
 * Holds the icon and text of one entry in the HUD item list.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDItem : MonoBehaviour
{
    public Image iconImage;
    public Text text;
}
