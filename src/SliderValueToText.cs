using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a slider's value in a text, followed by the addition (e.g. "s" for seconds).
/// </summary>
public class SliderValueToText : MonoBehaviour
{
    public Slider slider;
    public Text text;
    public string addition = string.Empty;

    private void Start()
    {
        slider.onValueChanged.AddListener((a) =>
        {
            ValueChanged();
        });
        ValueChanged();
    }

    public void ValueChanged()
    {
        text.text = slider.value.ToString() + addition;
    }
}
