// Stand-in for the NGUI UI toolkit's slider and progress bar (UISlider): a value from 0 to 1,
// snapped to numberOfSteps positions when that is above 1. A change of the value sends
// functionName with the new value to eventReceiver (the slider's own object when none is set).
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public Transform thumb;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public int numberOfSteps;

	[SerializeField] float rawValue = 1f;

	public float sliderValue {
		get { return Snap(rawValue); }
		set {
			float before = sliderValue;
			rawValue = Mathf.Clamp01(value);
			float after = sliderValue;
			if (after != before && !string.IsNullOrEmpty(functionName)) {
				GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
				receiver.SendMessage(functionName, after, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	float Snap(float v)
	{
		if (numberOfSteps <= 1) return v;
		return Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
	}
}
