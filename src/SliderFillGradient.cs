/*
 * Tints the slider's fill image from a gradient, once in Awake and again on every value change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderFillGradient : MonoBehaviour
{
	public Gradient gradient;

	private Slider slider;

	private void Awake()
	{
		slider = gameObject.GetComponent<Slider>();
		slider.onValueChanged.AddListener(ValueChanged);
		ValueChanged(slider.value);
	}

	private void ValueChanged(float value)
	{
        // Assumes a minimum of zero: value 5 with maxValue 10 samples the gradient at 0.5.
        slider.fillRect.GetComponent<Image>().color =
            gradient.Evaluate(slider.value / slider.maxValue);
    }
}
