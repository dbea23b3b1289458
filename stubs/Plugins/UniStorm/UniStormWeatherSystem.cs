// Stand-in for the UniStorm weather asset (UniStormWeatherSystem): the date, the time of day (as a
// share of the day) with the sun turned to match, the temperature and the weather: the forecast
// (weatherForecaster, a weather number) becomes the current weather when updateWS is called,
// blended in over the given number of frames. Nothing is drawn; it keeps that state.
using UnityEngine;

public class UniStormWeatherSystem : MonoBehaviour
{
	public Light sun;
	public float startTime;
	public float temperature;
	public int weatherForecaster;
	public int weatherType;
	// how far the current weather is blended in, 0..1
	public float weatherBlend = 1f;
	public int month = 1;
	public int day = 1;

	int mBlendFrames;

	// the time of day as a share of the day: 0.5 is noon
	public float timeOfDay { get; private set; }

	public void setTime(int month, int day, int hour, int minute)
	{
		this.month = month;
		this.day = day;
		timeOfDay = (hour + minute / 60f) / 24f;
		// the sun rises in the east at six, stands highest at noon and sets at eighteen o'clock
		if (sun != null) sun.transform.localRotation = Quaternion.Euler(timeOfDay * 360f - 90f, 170f, 0f);
	}

	public void updateWS(int blendFrames)
	{
		weatherType = weatherForecaster;
		mBlendFrames = Mathf.Max(0, blendFrames);
		weatherBlend = mBlendFrames > 0 ? 0f : 1f;
	}

	void Update()
	{
		if (weatherBlend < 1f) weatherBlend = Mathf.Min(1f, weatherBlend + 1f / mBlendFrames);
	}
}
