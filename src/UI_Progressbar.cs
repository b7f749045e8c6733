using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Horizontal bar of two images: a background and a fill child whose right edge follows Progress.
/// </summary>
public class UI_Progressbar : MonoBehaviour {

    public Image background;
    public Image fill;

    private float progress;

    /// <summary>
    /// From 0 (empty) to 1 (full); values outside are clamped, so a stat above its bar maximum
    /// shows a full bar.
    /// </summary>
    public float Progress {
        get {
            return progress;
        }
        set {
            progress = Mathf.Clamp01(value);
            fill.GetComponent<RectTransform>().anchorMax = new Vector2(progress, 1f);
        }
    }

    /// <summary>
    /// Creates an empty bar of the given size at the root; the caller parents and places it.
    /// </summary>
    public static UI_Progressbar Create(Vector2 size, Color background, Color fill) {
        GameObject go = new GameObject("Progressbar");
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = size;
        UI_Progressbar bar = go.AddComponent<UI_Progressbar>();
        bar.background = go.AddComponent<Image>();
        bar.background.color = background;

        // The fill stretches over the background from its left edge; Progress moves its right
        // anchor.
        GameObject fillObject = new GameObject("Fill");
        RectTransform fillRt = fillObject.AddComponent<RectTransform>();
        fillRt.SetParent(rt);
        fillRt.localScale = new Vector3(1, 1, 1);
        fillRt.anchorMin = new Vector2(0f, 0f);
        fillRt.anchorMax = new Vector2(0f, 1f);
        fillRt.offsetMin = new Vector2(0f, 0f);
        fillRt.offsetMax = new Vector2(0f, 0f);
        bar.fill = fillObject.AddComponent<Image>();
        bar.fill.color = fill;

        bar.Progress = 0f;
        return bar;
    }
}
