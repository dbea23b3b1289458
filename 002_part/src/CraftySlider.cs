/*
 * Keeps an integer value in step between a UISlider on the same object and an optional UIInput
 * field. The slider holds a 0–1 position, which is mapped linearly onto min..max. Typed text, the
 * up/down buttons (with hold-to-repeat) and slider drags all go through that mapping.
 * UpdateValues, which Awake runs, must run before use because it fetches the slider.
 */
using System;
using UnityEngine;

public class CraftySlider : IgnoreTimeScale
{

	public float downButtonTick = 0.1f;

	public float downButtonDelay = 0.3f;

	public UIInput input;

	public int max = 100;

	public int min;

	public int start;

	public int step = 1;

	protected UISlider slider;
	private bool ignoreNextUpdate;
	public OnSubmitDelegate OnSubmitCB;
	protected int buttonDown;
	protected float nextDown;
	private static UIInput.Validator gn;

	private int sliderToInput(float val)
	{
		// Lerps the 0–1 position into min..max and floors the result: with min 0 and max 100, 0.5
		// gives 50.
		return Mathf.FloorToInt(Mathf.Lerp(this.min, this.max, val));
	}

	private float inputToSlider(int val)
	{
		if (this.min == this.max)
		{
			return min;
		}
		// Inverse of sliderToInput: with min 0 and max 100, 50 gives 0.5.
		return (val - this.min * 1f) / (this.max - this.min * 1f);
	}

	public int val
	{
		get
		{
			return this.sliderToInput(this.slider.sliderValue);
		}

		set
		{
			this.start = value;
			this.UpdateValues();
		}
	}

	private void Awake()
	{
		this.UpdateValues();
	}

	public void UpdateValues()
	{
		this.slider = base.GetComponent<UISlider>();
		try {
			// Accepts a keystroke only if the resulting text still parses as an Int32, so letters
			// and values beyond int range are refused by returning '\0'.
			this.input.validator = delegate (string currentText, char nextChar) {
				try {
					Convert.ToInt32(currentText + nextChar);
				}
				catch (Exception) {
					return '\0';
				}
				return nextChar;
			};
		}
		catch (Exception) {
		}
		// One slider position per step: min 0, max 100 and step 5 give 21 positions.
		this.slider.numberOfSteps = (this.max - this.min) / this.step + 1;

		this.slider.sliderValue = this.inputToSlider(this.start);

		try {
			this.input.label.text = this.sliderToInput(this.slider.sliderValue).ToString();
		}
		catch (Exception) {
		}
	}

 
	public void OnButtonPress(GameObject sender)
	{
		if (sender.name == "ButtonDown")
		{
			this.buttonDown = -1;
		}
		else
		{
			this.buttonDown = 1;
		}
		// Moves one step at once; FixedUpdate repeats it while the button is held.
		this.slider.sliderValue = this.inputToSlider(this.sliderToInput(this.slider.sliderValue) + this.buttonDown * this.step);
		this.nextDown = this.downButtonDelay;
	}

	
	public void OnButtonRelease(GameObject sender)
	{
		this.buttonDown = 0;
	}
	
	public void OnSubmit(string inputstr)
	{
		this.OnInputChange(inputstr.Trim());
		if (this.OnSubmitCB != null)
		{
			this.OnSubmitCB();
		}
	}

 
	public void OnInputChanged(UIInput sender)
	{
		this.OnInputChange(sender.text);
	}

	
	private void OnInputChange(string newtext)
	{
		try {
			int newval = Convert.ToInt32(newtext);
			this.ignoreNextUpdate = true;
			this.slider.sliderValue = this.inputToSlider(newval);
		}
		catch (Exception) {
		}
	}

	
	private void FixedUpdate()
	{
		this.UpdateRealTimeDelta();
		if (this.buttonDown != 0)
		{
			// Counts real time, so the first repeat comes after 0.3 s and later ones every 0.1 s.
			this.nextDown -= this.realTimeDelta;
			if (this.nextDown <= 0f)
			{
				this.slider.sliderValue = this.inputToSlider(this.sliderToInput(this.slider.sliderValue) + this.buttonDown * this.step);
				this.nextDown = this.downButtonTick;
			}
		}
	}


	public void OnSliderChange(float newval)
	{
		// Skips the one call that follows typed input moving the slider, so the text being typed
		// is not rewritten.
		if (this.ignoreNextUpdate)
		{
			this.ignoreNextUpdate = false;
			return;
		}
		try {
			this.input.label.text = this.sliderToInput(newval).ToString();
			// Snaps a drag back onto the position of the whole number just shown.
			float calcval = this.inputToSlider(Convert.ToInt32(this.input.label.text));
			if (newval != calcval)
			{
				this.slider.sliderValue = calcval;
			}
		}
		catch (Exception) {
		}
	}


	public delegate void OnSubmitDelegate();
}
