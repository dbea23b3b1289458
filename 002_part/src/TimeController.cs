/*
 * Moves the party's game clock forward every frame, either at a speed chosen by the travel mode or
 * as a timed skip by a set amount. Each step returns messages, which are queued and shown grouped
 * by character in a chain of message boxes. After each step the clock also drives the day-time
 * sprites and the town weather. initTime must run with a party before Update does anything, and
 * Start creates the static queue that Update writes to.
 */
using System.Collections.Generic;
using PRIVIVAN.Model;
using UnityEngine;

public class TimeController : MonoBehaviour
{
	public enum Mode
	{
		standard,
		landtravel,
		seatravel
	}

	private static bool _paused;
	/// <summary>
	/// While a skip is running, a write here is stored as the state to restore when the skip ends,
	/// so the skip is never paused halfway.
	/// </summary>
	public static bool timePaused {
		get {
			return _paused;
		}
		set {
			if (advancingTime)
				wasPaused = value;
			else
				_paused = value;
		}
	}
	public static Mode timeMode;
	public static List<WhoWhat> messageQueue;
	/// <summary>
	/// Stays set after a skip with a callback finishes; only initTime or a later advanceTime
	/// without a callback clears it, and until then queued messages are not shown.
	/// </summary>
	public static bool holdQueue;
	private static float advanceTimeBy;
	
	public delegate void Callback ();
	
	public static Party cp = null;
	private static GlobalSettings.TimeSettings settings;
	private static Callback cbAdvanceDone;

	private static bool wasPaused;
	// The eased temperature keeps its fraction here; the weather system gets it in whole degrees.
	private float temperature;
	
	public static void initTime (Party p)
	{
		cp = p;
		// A skip the game before left running ends here, and its callback is not called.
		advanceTimeBy = 0f;
		cbAdvanceDone = null;
		holdQueue = false;
		// advanceTimeBy is zeroed first so that this write reaches _paused directly instead of
		// wasPaused.
		timePaused = true;
		
		settings = GlobalSettings.time;
		timeMode = Mode.standard;
	}
	
	/// <summary>
	/// Amount is in the same unit as currentTime. An amount of zero or less unpauses time without
	/// starting a skip, so normal time then runs and cb is never called.
	/// </summary>
	public static void advanceTime (float amount, Callback cb = null)
	{
		holdQueue = (cb != null);
		// A second advance keeps the pause state from before the first.
		if (!advancingTime) {
			wasPaused = timePaused;
			timePaused = false;
		}
		advanceTimeBy = amount;
		cbAdvanceDone = cb;
	}

	public static bool advancingTime {
		get {
			return advanceTimeBy > 0f;
		}
	}
	
	void Start ()
	{
		cp = null;
		timePaused = true;
		messageQueue = new List<WhoWhat> ();
	}
	
	void Update ()
	{
		if (cp == null || timePaused)
			return;
		
		
		float advanceBy = 0f;
		if (advanceTimeBy > 0f) {
			// The division by 86400 turns game seconds into a fraction of a day; with a factor of
			// 60 and a delta of 0.02 s, a step is 1.2 game seconds, or about 0.0000139. Min keeps
			// the last step from overshooting the amount left.
			advanceBy = Mathf.Min (advanceTimeBy, (Time.deltaTime * settings.passTimeFactor) / 86400f);
			advanceTimeBy -= advanceBy;
			if (advanceTimeBy <= 0f) {
				// The callback runs before the pause state is restored, so a pause it sets is
				// replaced by the saved one.
				if (cbAdvanceDone != null)
					cbAdvanceDone.Invoke ();
				advanceTimeBy = 0f;
				cbAdvanceDone = null;
				timePaused = wasPaused;
			}
		} else {
			switch (timeMode) {
			case Mode.landtravel :
				advanceBy = (Time.deltaTime * settings.landTravelTimeFactor) / 86400f;
				break;
			case Mode.seatravel :
				advanceBy = (Time.deltaTime * settings.seaTravelTimeFactor) / 86400f;
				break;
			default:
				advanceBy = (Time.deltaTime * settings.normalTimeFactor) / 86400f;
				break;
			}
		}
		messageQueue.AddRange (cp.advanceCurrentTime (advanceBy));
		
		PRIVIVANTime dt = new PRIVIVANTime (cp.currentTime);
		
		MCP.mInst.devInfoLabel.text = dt.date + "\n" + dt.time + "\n" + cp.currentTime;
		TimeDisplaySprite.setDayTime (dt.timeFraction);
		syncWeatherSystem ();
		if (!holdQueue && messageQueue.Count > 0) {
			DDCharacters.updateCharacterView (false);
			displayMessageQueue ();
		}
	}
	
	/// <summary>
	/// Shows the first queued message together with every other message for the same character in
	/// one box. Closing the box calls this again for the next character, until the queue is empty.
	/// </summary>
	private void displayMessageQueue ()
	{
		if (messageQueue.Count == 0) {
			DDCharacters.updateCharacterView (false);
			return;
		}
		List<WhoWhat> display;
		display = new List<WhoWhat> (1);
		display.Add (messageQueue [0]);
		messageQueue.RemoveAt (0);
		foreach (WhoWhat ww in messageQueue) {
			if (ww.who == display [0].who) {
				display.Add (ww);
			}
		}
		string txt = string.Empty;
		CraftyLocalization cl = CraftyLocalization.instance;
		foreach (WhoWhat ww in display) {
			messageQueue.Remove (ww);
			txt += cl.Get (ww.what, ww.who.shortname);
		}
		Messagebox.show (txt, delegate() {
				displayMessageQueue ();
			}, false);
	}
	
	public void syncWeatherSystem (bool initial = false)
	{
		// Acts only when the current location is a TownView; elsewhere it does nothing.
		if (MCP.mInst.currentLocation is TownView) {
			TownView tv =  MCP.mInst.currentLocation as TownView;
			PRIVIVANTime ct = new PRIVIVANTime (cp.currentTime);
			tv.usws.startTime = ct.timeFraction;
			tv.usws.setTime (ct.earthMonth, ct.earthDay, ct.hour, ct.minute);
			
			WeatherForecast f = MCP.cp.weather;
			tv.usws.weatherForecaster = f.uwsValue;
			
			if (initial) {
				// On the first sync the temperature is set directly instead of eased.
				tv.usws.updateWS (200);
				temperature = f.getTempF (ct.timeFraction);
				tv.usws.temperature = Mathf.RoundToInt (temperature);
			} else {
				// Eases toward the forecast at deltaTime per frame; from 50 toward 60 with a delta
				// of 0.02 it gives 50.2, which still shows as 50.
				temperature = Mathf.Lerp (temperature, f.getTempF (ct.timeFraction), Time.deltaTime);
				tv.usws.temperature = Mathf.RoundToInt (temperature); 
			}
		}
	}
}
