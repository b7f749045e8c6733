/*
 * On click, sends every other listed flyout out and brings this panel in; the listener is wired
 * once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ZombieModeButton : MonoBehaviour
{
    public UI_Flyout panel;
    public UI_Flyout[] otherFlyouts;
    private void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            for(int i = 0;i < otherFlyouts.Length;i++)
            {
                otherFlyouts[i].flyOut();
            }
            panel.flyIn();
        });
    }
}
