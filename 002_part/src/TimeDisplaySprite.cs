/*
 * Scrolls a texture atlas of day-time frames so that the frame for the current time of day shows
 * in a UI texture. Every enabled instance registers itself in a static list, which setDayTime
 * updates all at once. While the sprite is hovered, its tooltip shows the current date and time
 * and is refreshed each frame.
 */
using System.Collections.Generic;
using PRIVIVAN.Model;
using UnityEngine;

public class TimeDisplaySprite : MonoBehaviour
{
	public int width;
	public int height;
	public int basewidth;
	public int baseheight;
	public float leftoffset = 0f;
	
	public static List<TimeDisplaySprite> instances;
	
	public UITexture tgt;
	
	private bool ttActive;
	
	void OnEnable ()
	{
		if (instances == null) {
			instances = new List<TimeDisplaySprite> ();
		}
		instances.Add (this);
		
		ttActive = false;
		if (MCP.partyReady)
			setTimeInternal (MCP.currentTime);
	}
	
	void OnDisable ()
	{
		instances.Remove (this);
	}
	
	/// <summary>
	/// The atlas holds cols × rows frames, and the time fraction picks one of them; with 8 columns
	/// and 32 rows there are 256 frames, and 0.5 picks frame 128, which gives a left offset of 0
	/// and a top offset of 0.5. The public leftoffset shifts every frame.
	/// </summary>
	private void setTimeInternal (float t)
	{
		int cols = width / basewidth;
		int rows = height / baseheight;
		
		float colfac = 1.0f / cols;
		float rowfac = 1.0f / rows;
		
		PRIVIVANTime dt = new PRIVIVANTime (t);
		t = dt.timeFraction;
		
		int pos = Mathf.FloorToInt (t * (rows * cols));
		float leftOffset = (pos % cols) * colfac;
		float topOffset = (pos / cols) * rowfac;
		
		Rect r = tgt.uvRect;
		
		tgt.uvRect = new Rect (leftOffset+leftoffset, topOffset, r.width, r.height);
		
	}

	void Update ()
	{
		// Refreshed every frame only while the pointer is over the sprite, so the time in the
		// tooltip keeps running.
		if (ttActive) {
			PRIVIVANTime dt = MCP.cTime;
			UICraftyTooltip.UpdateText (dt.time, dt.date);
		}
	}
	
	public static void setDayTime (float t)
	{
		if (instances == null)
			return;
		
		foreach (TimeDisplaySprite tdr in instances) {
			tdr.setTimeInternal (t);
		}
		
	}
	
	void OnTooltip (bool isIn)
	{
		if (isIn) {
			PRIVIVANTime dt = MCP.cp.ctime;
			
			ttActive = true;
			
			UICraftyTooltip.ShowText (dt.time, dt.date, (transform.position));
		} else {
			ttActive = false;
			UICraftyTooltip.ShowText (null, string.Empty);
		}
	}
}
