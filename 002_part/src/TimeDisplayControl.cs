/*
 * Sets the sky colors, the sun and moon lights and the visible sun or moon sphere from a time of
 * day given as a fraction from 0 to 1. setDayTime stores the time and recalculates all of these at
 * once, but only while the component's object is active. The day is split at fixed points: night
 * until 0.20, morning at 0.33, midday at 0.5, dusk at 0.7, and night again from 0.85. Between
 * those points, the colors and intensities are linear blends.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class TimeDisplayControl : MonoBehaviour {
	public Color horizonMorning;
	public Color horizonDay;
	public Color horizonDusk;
	public Color horizonNight;
	
	public Color backgroundMorningColor;
	public Color backgroundMiddayColor;
	public Color backgroundDuskColor;
	public Color backgroundNightColor;

	public Color MorningAmbientLight;
	public Color MiddayAmbientLight;
	public Color DuskAmbientLight;
	public Color NightAmbientLight;
	
	
	private Color sunlight;
	private Color horizon;
	private Color bg;
	
	public GameObject HorizonObj;
	public GameObject sunLightObj;
	public GameObject moonLightObj;
	public GameObject sunSphereParent;
	public GameObject moonSphereParent;
	
	public GameObject allparent;
	public Camera cam;
	
	public float moonMaxIntensity = 0.4f;
	public float sunMaxIntensity = 1f;
	
	
	/// <summary>
	/// Time of day as a fraction of a day, set through setDayTime.
	/// </summary>
	public float ctime;
	
	public float normalRenderInterval = 3f;
	public float fastRenderInterval = 0.25f;
	public float lastRender;
	
	public static TimeDisplayControl mInst;
	
	private CameraRenderSettings crs;

	void Start () {
		mInst = this;
		crs = GetComponent<CameraRenderSettings> ();
	}
	
	private void updatePosition ()
	{
		float sunMorn = 0.33f;
		float sunMid = 0.5f;
		float sunDusk = 0.7f;
		
		float startTime = 0.20f;
		float endTime = 0.85f;
		
		float pos;
		
		// Before 0.20 and from 0.85 on, all colors stay at their night values; in between, each
		// segment blends from its start color to its end color, so at 0.265 the result is halfway
		// from night to morning.
		if (ctime <= startTime || ctime >= endTime)
		{
			sunlight = NightAmbientLight;
			horizon = horizonNight;
			bg = backgroundNightColor;
		}
		else if (ctime < sunMorn)
		{
			pos = (ctime - startTime) / (sunMorn - startTime);
			sunlight = Color.Lerp (NightAmbientLight, MorningAmbientLight, pos);
			horizon = Color.Lerp (horizonNight, horizonMorning, pos);
			bg = Color.Lerp (backgroundNightColor, backgroundMorningColor, pos);
			
		}
		else if (ctime < sunMid)
		{
			pos = (ctime - sunMorn) / (sunMid - sunMorn);
			sunlight = Color.Lerp (MorningAmbientLight, MiddayAmbientLight, pos);
			horizon = Color.Lerp (horizonMorning, horizonDay, pos);
			bg = Color.Lerp (backgroundMorningColor, backgroundMiddayColor, pos);
			
		}
		else if (ctime < sunDusk)
		{
			pos = (ctime - sunMid) / (sunDusk - sunMid);
			sunlight = Color.Lerp (MiddayAmbientLight, DuskAmbientLight, pos);
			horizon = Color.Lerp (horizonDay, horizonDusk, pos);
			bg = Color.Lerp (backgroundMiddayColor, backgroundDuskColor, pos);
			
		}
		else if (ctime < endTime)
		{
			pos = (ctime - sunDusk) / (endTime - sunDusk);
			sunlight = Color.Lerp (DuskAmbientLight, NightAmbientLight, pos);
			horizon = Color.Lerp (horizonDusk, horizonNight, pos);
			bg = Color.Lerp (backgroundDuskColor, backgroundNightColor, pos);
			
		}
		
		HorizonObj.renderer.material.color = horizon;
		cam.backgroundColor = bg;
		if (crs != null) {
			// The ambient light gets the background color, not the light color.
			crs.ambientLight = bg;
		}
		
		// The sun rises from 0 to a third of its maximum between 0.20 and 0.33, reaches its
		// maximum at 0.4, stays there until 0.6, falls back to a third by dusk and reaches 0 at
		// 0.85.
		if (ctime < startTime)
		{
			sunLightObj.light.intensity = 0f;
		}
		else if (ctime < sunMorn)
		{
			sunLightObj.light.intensity = Mathf.Lerp (0f, sunMaxIntensity / 3, (ctime - startTime) / (sunMorn - startTime));
			
		}
		else if (ctime < 0.4f)
		{
			sunLightObj.light.intensity = (sunMaxIntensity / 3)
					+ Mathf.Lerp (0f, sunMaxIntensity / 3 * 2, (ctime - sunMorn) / (0.4f - sunMorn));
			
		}
		else if (ctime < 0.6f)
		{
			sunLightObj.light.intensity = sunMaxIntensity;
			
		}
		else if (ctime < sunDusk)
		{
			sunLightObj.light.intensity = (sunMaxIntensity / 3) + Mathf.Lerp (sunMaxIntensity / 3 * 2, 0f, (ctime - 0.6f) / (sunDusk - 0.6f));
			
		}
		else if (ctime < endTime)
		{
			sunLightObj.light.intensity = Mathf.Lerp (0f, sunMaxIntensity / 3, (ctime - endTime) / (sunDusk - endTime));
		}
		
		sunLightObj.light.color = sunlight;
		
		Quaternion q = Quaternion.identity;
		// Mathf.Lerp clamps its factor, so the angle is 180 before morning and 0 after dusk; at
		// 0.5 the factor is 0.17/0.37, about 0.46, which gives about 97 degrees.
		q.eulerAngles = new Vector3 (Mathf.Lerp (180f, 0f, (ctime - sunMorn) / (sunDusk - sunMorn)), 0f, 0f);
		sunLightObj.transform.localRotation = q;
		
		moonLightObj.light.color = sunlight;
		// The moon is dark between morning and dusk, full at night, fades out from 0.20 to 0.33
		// and fades in from 0.7 to 0.85.
		if (ctime > sunMorn && ctime < sunDusk)
		{
			moonLightObj.light.intensity = 0f;
		}
		else
		{
			if (ctime < startTime || ctime > endTime)
				moonLightObj.light.intensity = moonMaxIntensity;
			else if (ctime > startTime && ctime < sunMorn)
				moonLightObj.light.intensity =
						Mathf.Lerp (moonMaxIntensity, 0f, (ctime - startTime) / (sunMorn - startTime));
			else if (ctime > sunDusk)
				moonLightObj.light.intensity =
						Mathf.Lerp (0f, moonMaxIntensity, (ctime - sunDusk) / (endTime - sunDusk));
		}
		
		// Only one sphere is active at a time; each one's z angle is blended across its own half
		// of the day, while the other angles keep their current values.
		if (ctime > sunMorn && ctime < sunDusk)
		{
			sunSphereParent.SetActive (true);
			moonSphereParent.SetActive (false);
			q = sunSphereParent.transform.rotation;
			Vector3 euler = q.eulerAngles;
			euler.z = Mathf.Lerp (60f, -40f, (ctime - sunMorn) / (sunDusk - sunMorn));
			q.eulerAngles = euler;
			sunSphereParent.transform.rotation = q;
			
		}
		else
		{
			sunSphereParent.SetActive (false);
			moonSphereParent.SetActive (true);
			q = moonSphereParent.transform.rotation;
			Vector3 euler = q.eulerAngles;
			if (ctime > sunDusk)
			{
				euler.z = Mathf.Lerp (60f, 10f, (ctime - sunDusk) / (1f - sunDusk));
			}
			else
			{
				euler.z = Mathf.Lerp (10f, -40f, ctime / sunMorn);
			}
			q.eulerAngles = euler;
			moonSphereParent.transform.rotation = q;
		}
		
		q = Quaternion.identity;
		if (	ctime >= sunDusk)
		{
			// Because of the clamping, the factor stays at 0 until 0.85, so the angle is 180 from
			// dusk until then and turns toward 90 by the end of the day.
			q.eulerAngles = new Vector3 (Mathf.Lerp (180f, 90f, (ctime - endTime) / (1f - endTime)), 0f, 0f);
		}
		else
		{
			q.eulerAngles = new Vector3 (Mathf.Lerp (90f, 0f, ctime / startTime), 0f, 0f);
		}
		moonLightObj.transform.rotation = q;
	}
	
	private IEnumerator deactAgain ()
	{
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		allparent.SetActive (false);
		cam.enabled = false;
	}
	
	void OnGUI ()
	{
	}
	
	private IEnumerator GenerateTextures (){
		float p = 0f;
		int i = 0;
		
		int w = 2048;
		int h = 2048;
		
		int cols = w / 256;
		float cnt = ((w / 256) * (h / 64));
		float delta = 1f / cnt;

		Texture2D t = new Texture2D(w,h);
		while(p < 1f)
		{
			setDayTime (p, false);
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			
			RenderTexture.active = cam.targetTexture; 
			t.ReadPixels(new Rect(0, 0, 256, 64), (i % cols) * 256, (i / cols) * 64);
			p += delta;
			i++;
		}
		File.WriteAllBytes (string.Format("D:\\temp\\timestuff_{0}_{1}.png", w, h), t.EncodeToPNG ());
		
	}
	
	public static void setDayTime (float newctime, bool dofast = false)
	{
		if (mInst != null && mInst.gameObject.activeSelf) {
			mInst.ctime = newctime;
			// Records the real time of this render in lastRender.
			mInst.lastRender = Time.realtimeSinceStartup;
			mInst.updatePosition ();
		}
	}
}
