using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Tracks one party's progress along a TravelRoute. updateJourney advances percOnRoute by
	/// travelDir and returns true whenever travel halts: an event, a camp, arrival, no AU left, or
	/// already standing still.
	/// </summary>
	public class Journey 
	{
		public float percOnRoute;  //!< position of journey from route start to end, from 0 (start) to 1 (end) [will be translated to % and back on XML write/read]
		
		public float lastUpdate; //!< when was the Journey last updated
		
		private bool _move;
		public bool moving { get { return _move; } set { _move = value;} }
		
		public int travelDir; //!< direction we are traveling (-1: from end to start; +1: from start to end)
		
		public float lastBreak; //!< last time we made a pause - was at night, low AU, NPC wants us to
		
		public float lastCheck; //!< last time we checked if we are at night, low AU, NPC wants us to
		
		public bool forcedmarch; //!< Forced March mode selected?
		
		public string startloc; //!< start Location Name of the Journey, needed for ffuther checks. If name is the same as road target, this will cause more checks like harbors and such


		[XmlIgnore]
		public TravelRoute route; //!< TravelRoute assigned to this Journey. As XML Attribute irgnore, because we need to serialize routeName instead
		[XmlIgnore]
		public RouteEvent currentevent { private set; get; } //!< points to active event when moving stopped

		/////
		// random checks 
		public float nextAUupdate;  //!< time of next AU Usage check
		[XmlIgnore]
		public string breakReason { private set; get; } //!< reason for current Stop
		[XmlIgnore]
		public string breakDetail { private set; get; } //!< detail on the Stop reason
		public float nextRandomCheck; //!< next check random events - roll a test to see if there is one
		public float nextRandomTime; //!< time of possible next random event
		[XmlIgnore]
		protected RouteEvent nextRandomEvent; //!< random event pointer
		//#######
		// default movement speed settings
		private GlobalSettings.TravelSettings settings;
		private float oldts; //!< last reported travel speed



		/// <summary>
		/// Serialized in place of route. The setter resolves the name through TravelRoute.repo, so
		/// the name must already be registered there when a save is read, and the getter needs
		/// route set.
		/// </summary>
		public string  routeName //!< just to avoid problems on XmlSerizalization - we need to ignore the route property and instead serialie the name
		{
			get
			{
				return route.name;
			}
			set
			{
				route = TravelRoute.repo[value];
			}
		}
		
		
		public string from
		{
			get
			{
				if (travelDir==1)
				{
					return route.fromTown;
				}
				return route.toTown;
			}
		}
		
		public string to
		{
			get
			{
				if (travelDir == -1)
				{
					return route.fromTown;
				}
				return route.toTown;
			}
		}
		
		
		// generic journey functions

		public Journey()
		{
			settings = GlobalSettings.travel;
			lastBreak = 0f;
			lastCheck = 0;
			nextRandomCheck = 0f;
			nextRandomTime = 0f;
			nextRandomEvent = null;
			oldts = 0f;
		}

		private void initJourney(bool directionPlus,TravelRoute travelroute, string startlocation)
		{
			startloc = startlocation;
			route = travelroute;
			if (directionPlus)
			{
				travelDir = 1;
				percOnRoute = 0f;	
			}
			else
			{
				travelDir = -1;
				percOnRoute = 1f;
			}
			moving = false;
			forcedmarch = false;
			route = travelroute;
			lastBreak = MCPIF.currentTime;
			lastCheck = MCPIF.currentTime+PRIVIVANTime.oneHour*4f;
			// One AU is charged every oneHour / AUusage, so with AUusage 4 a point is taken every
			// quarter hour.
			nextAUupdate = MCPIF.currentTime+ PRIVIVANTime.oneHour / AUusage;
			nextRandomCheck = MCPIF.currentTime;
			nextRandomTime = MCPIF.currentTime+ 2f;
			oldts = 0f;
		}
		
		
		public Journey(bool directionPlus,TravelRoute travelroute, string startlocation) 
		{
			settings = GlobalSettings.travel;
			initJourney(directionPlus,travelroute,startlocation);
		}

		public Journey(bool directionPlus, TravelRoute travelroute, string startlocation, float position)
		{
			settings = GlobalSettings.travel;
			initJourney(directionPlus, travelroute, startlocation);
			// Clamping runs after initJourney, so the given position replaces the 0 or 1 start
			// that initJourney set, while travelDir still follows directionPlus.
			percOnRoute = Mathf.Clamp01(position); 
		}


		/// <summary>
		/// Land speed is the road base speed multiplied by the night, forced-march and weather
		/// factors. Sea speed comes from the booked passage stored at startloc under
		/// "harbor_booked_&lt;route&gt;": distance / val3 / 24, with val3 in days. For example,
		/// distance 240 and val3 2 give 240 / 2 / 24 = 5.
		/// </summary>
		public float travelSpeed // speed in miles per PRIVIVAN Hour (not RL one!) E.g. walking Speed 24 Miles per Day is 1 Mile in PRIVIVAN Hours, 1 Mile per PRIVIVAN Hour is 2 Days walking
		{
			get
			{
				if (route.type==RouteType.land)
				{
				    var q = route.getRoadQ(percOnRoute);
					float sbase = settings.getLandSpeed(q.speedtype,q.quality);

					var ctime = MCPIF.ctime;
					// The night window wraps past midnight, so either bound alone counts as night.
					if (ctime.timeFraction >= settings.nightFrom || ctime.timeFraction <= settings.nightTo)
					{
						sbase *= settings.nightSpeed; //we slow down during night
					}

					if (forcedmarch) 
					{
						sbase *= settings.forcedSpeed; //we speed up during forced march
					}

					sbase *= settings.getWeatherSpeed(MCPIF.cp.weather.uwsValue);

					// Logs only on change. oldts starts at 0, so the first call after init always
					// logs.
					if(oldts != sbase)
					{
						MCPIF.logMessageCB("new Journey speed now " + sbase);
						oldts = sbase;
					}

					return sbase;
				}
		    else
		    {
					BuildingState h = MCPIF.cp.getBuildingState(startloc,"harbor_booked_"+route.name);
					return route.distance / h.val3 / 24f;
		    }
			}
		}

		/// <summary>
		/// The night factor is applied first and forced march is rounded up afterwards. For
		/// example, auday 3 and forcedmarchmod 1.5 give 4.5, which becomes 5 by day.
		/// </summary>
		public int AUusage // how much AU do we use in an standard hour
		{
			get 
			{	
				int au = settings.auday;
				var ctime = MCPIF.ctime;
				if (ctime.timeFraction >= settings.nightFrom || ctime.timeFraction <= settings.nightTo)
				{
					au *= settings.aunight; //we use more AU during night
				}
				
				if (forcedmarch) 
				{
					au = Mathf.CeilToInt(au * settings.forcedmarchmod);
				}
				return au;
			}
		}
		
		
		/// utility functions
		
		public void continueJourney(bool resetAUup = false)
		{
			// Restarts the AU clock so that the time spent stopped is not charged on resuming.
			if (resetAUup)
			{
				nextAUupdate = MCPIF.currentTime + PRIVIVANTime.oneHour / AUusage;
				lastBreak = MCPIF.currentTime;
			}
			breakReason = "";
			breakDetail = "";
			currentevent = null; //need to delete the event, so the routeevent is not retriggered!
			moving = true;
			lastUpdate = MCPIF.currentTime;
		}
		
		public void stopMoving()
		{
			moving = false; // for now we just stop, there is nothing special we need to do
		}
		
		public void userBreak()
		{
			doBreak("userbreak", true);
		}
		
		private void doBreak(string reason, bool camp=false)
		{
			breakReason = reason;
			if (camp)
			{
				generateRandomCamp();
				lastBreak = MCPIF.currentTime;
			}
			moving = false;
		}


		/// <summary>
		/// Tries three rolls and stops at the first success: orientation if the hint is known, then
		/// orientation with modifier 2 for remembered places, then wilderness survival. Only places
		/// not yet remembered and not from "random" routes are added to knownPlaces.
		/// </summary>
		private bool checkRestEvent(RouteEvent ev) // called for rest, hunt and herb events
		{
			if ((ev.type!="hunt")&&(ev.type!="rest")&&(ev.type!="herb"))
			{
				return false;
			} 
			bool found = false;
			if (MCPIF.cp.tipKnown(ev.hint) ) // we need to get the area number right!
			{
				Dice.SkillRoll sr = MCPIF.cp.ap.character[0].checkSkill("orientierung"); 
				found = sr.isSuccess;
			}

			bool alreadyKnown=false;
			if (!found)
			{
				if (MCPIF.cp.knownPlaces.Contains(ev.id) ) // already found, so we shortcut checking
				{ 
					Dice.SkillRoll sr  = MCPIF.cp.ap.character[0].checkSkill("orientierung",2);
					found = sr.isSuccess;
					alreadyKnown = true;
				}
			}
			if (!found ) // wildnisleben is always checked because of event type
			{
				Dice.SkillRoll sr = MCPIF.cp.ap.character[0].checkSkill("wildnisleben");
				found = sr.isSuccess;
			}

			if (found) 
			{
				if (!alreadyKnown && (ev.route != "random")) // random campt should not be remembered!
				{
					MCPIF.cp.knownPlaces.Add(ev.id);
				}
				doBreak("event");
				currentevent = ev;
			}
			return found;
		}

		
		public bool updateJourney()
		{
			float diff = MCPIF.currentTime - lastUpdate;
			lastUpdate = MCPIF.currentTime;

			if (moving)
			{
				float oldPercOnRoute = percOnRoute;
				// delta is in route distance units, and dividing by distance turns it into a
				// fraction. percOnRoute may overshoot past 0 or 1, which is why the arrival check
				// uses >= and <=.
				float delta = travelDir * diff * 24f * travelSpeed; // diff is in PRIVIVAN days - 1 day = 1 Hour PRIVIVAN = 24 Miles RL
				percOnRoute += (delta / route.distance);
				if (route.type == RouteType.land)
				{
					var q = route.getRoadQ(percOnRoute);
					if (q.type == LandRouteType.mountain)
					{
						MCPIF.cp.area = WeatherForecast.Area.mountain;
					}
					else if (q.type == LandRouteType.seawater)
					{
						MCPIF.cp.area = WeatherForecast.Area.coast;
					}
					else
					{
						MCPIF.cp.area = WeatherForecast.Area.general;
					}
				}
				else
				{
					MCPIF.cp.area = WeatherForecast.Area.coast;
				}

				if (updateNextAU())
				{
					return true; // error condition, no AU left
				}
				// first we find out if we need to trigger a random event - we remember the random event so at the next random event opportunity we don't need to roll it again
				var evs = route.getEventsByPos(oldPercOnRoute*100,percOnRoute*100);
				foreach (RouteEvent ev in evs)
				{
					if (checkRestEvent(ev)) return true;
					if (checkStandardEvent(ev)) return true;
				}
			}
			else
			{
				// While stopped, the AU deadline moves forward by the elapsed time, so resting
				// never drains AU.
				nextAUupdate += diff;
			}
			// Runs after the event checks, so an event hit on the final step halts travel first,
			// and arrival is registered on a later update.
			if ((percOnRoute >= 1f && travelDir == 1) || (percOnRoute <= 0f && travelDir == -1 )) // we arrived at destination
			{
				doBreak("arrival");
				breakDetail = travelDir == 1 ? route.toTown : route.fromTown;
				return true;
			}
			if (route.type==RouteType.land) // message to check for resting place is only valid for land routes
			{
				PRIVIVANTime ctime = MCPIF.ctime;
				// A camp is suggested only once breakInterval has passed since lastBreak, and then
				// only outside travel hours or when any member is below 10 AU.
				if ( lastBreak < ctime.timestamp - settings.breakInterval) // break interval up, need another break
				{
					if (ctime.timeFraction >= settings.travelTo || ctime.timeFraction <= settings.travelFrom || MCPIF.cp.ap.lowestAU() < 10) // its dark -we search for a COOL PLACE to live in
					{
						doBreak("camp_suggest",true);
						return true;
					}
				}
			}

			if (moving && (nextRandomCheck <= MCPIF.currentTime)) // possible sub-optimal code: we really want to sort out the Group of Still Unknown locations so we skip those known
			{
				nextRandomCheck = MCPIF.ctime.dateFraction + 1f; //next random check 
				Debug.Log("JOURNEY: Doing Random Check");
				// Range(0,3) yields 0, 1 or 2, so an encounter happens with a chance of 2 in 3.
				var res = UnityEngine.Random.Range(0,3) > 0;
				if (!res) // no random encountert
				{
					Debug.Log("JOURNEY: No Random encounter");
					nextRandomTime = nextRandomCheck + 1f; //next Random Check
				}
				else //random encounter!
				{
					List<RouteEvent> randoms = route.getRandomEvents();
					Debug.Log("JOURNEY: Available Random encounter number: "+randoms.Count);
					if (randoms != null && randoms.Count > 0)
					{
						nextRandomEvent = getWeightedRandom(randoms);
						if (nextRandomEvent.rName == "totenschiff")
						{
							if (MCPIF.ctime.timeFraction < PRIVIVANTime.oneHour)
							{
								nextRandomTime = MCPIF.currentTime; // if its before 1:00 you can still see it passing in the dark
							} else
							{
								nextRandomTime = MCPIF.ctime.dateFraction - 0.5f * PRIVIVANTime.oneHour; // if its after 1:00, you see it passing over the horizon at sunset
							}
						} else
						{
							// The encounter is scheduled at a random moment between now and the
							// next check.
							nextRandomTime = UnityEngine.Random.Range(MCPIF.currentTime,nextRandomCheck);
							Debug.Log("JOURNEY: Random encounter at: " + nextRandomTime );
						}
					}
					else
					{
						nextRandomTime = nextRandomCheck + 1f; //next Random Check
					}
				}
			}
			if (moving && (nextRandomTime <= MCPIF.currentTime) && (nextRandomEvent != null)) 
			{ //execute next Random event
				
				Debug.LogWarning("JOURNEY: executing Random Encounter");
				if (checkStandardEvent(nextRandomEvent))
				{
					nextRandomEvent = null;
					return true;
				}
				
			}
			// Any stopped journey reports true, even if nothing happened during this update.
			return !moving;
		}


		private RouteEvent getWeightedRandom(List<RouteEvent> randoms)
		{
			// Uniform pick, so every random event is equally likely.
			return randoms[UnityEngine.Random.Range(0, randoms.Count)];//no actual wheigting bc. we don't have any data yet to weigh with
		}

		
		/// <summary>
		/// The loop catches up on every AU interval that elapsed since the last update, taking 1 AU
		/// per interval. It forces a camp as soon as removeAU fails.
		/// </summary>
		private bool updateNextAU()
		{
			if (route.type == RouteType.land) // sea routes have no User for AU
			{
				while (nextAUupdate < MCPIF.currentTime)
				{
					nextAUupdate += PRIVIVANTime.oneHour / AUusage;
					if (!MCPIF.cp.ap.removeAU(1))
					{
					    doBreak("camp_force",true);
						return true;
					}
				}
			}
			return false;
		}


		private bool checkStandardEvent(RouteEvent ev)
		{
			if (ev.type == "hostel" ||ev.type == "event") // no skillcheck needed for event
			{
				doBreak("event");
				currentevent = ev;
				return true;

			}
			return false;
		}


		/// <summary>
		/// On success, restskill points are split at random over rest, hunt and water in that
		/// order, and whatever is left goes to herb. On failure, each of the four gets an
		/// independent roll minus 4.
		/// </summary>
		private void generateRandomCamp()
		{
			currentevent = new RouteEvent("randomrest");
			Dice.SkillRoll sr = MCPIF.cp.ap.character[0].checkSkill("wildnisleben",-4);
			if (sr.isSuccess)
			{
				
				int points = sr.restskill;
				// Each step takes a random share of what remains. For example, 5 points could go
				// rest 2, hunt 3, water 0, leaving nothing for herb.
				points -= addCEMod("rest",points);
				if (points > 0)
				{
					points -= addCEMod("hunt", points);
				}
				if (points > 0)
				{
					points -= addCEMod("water", points);
				}
				if (points > 0)
				{
					currentevent.addMod("herb", points);
				}
            } else
			{
				currentevent.addMod("rest", Dice.roll(6, 0, 1) - 4);
				currentevent.addMod("hunt", Dice.roll(6, 0, 1) - 4);
				currentevent.addMod("water", Dice.roll(6, 0, 1) - 4);
				currentevent.addMod("herb", Dice.roll(6, 0, 1) - 4);
			}
        }

		/// <summary>
		///  returns random number from 0 to input for Camp Event generation
		/// </summary>
		/// <param name="name">name of the Camp Event</param>
		/// <param name="max">max available points to use</param>
		/// <returns>points used</returns>
		private int addCEMod(string name, int max)
		{
			// The integer Range excludes its upper bound, so max + 1 makes max itself reachable.
			int val = UnityEngine.Random.Range(0, max + 1);
			if (val > 0)
			{
				currentevent.addMod(name, val);
			} 
			return val;
		}
		
		/// <summary>
		/// Turns a One Way Journey around -> the current start becomes the target, but the journey continues from the point where it was stopped.
		/// </summary>
		public void turnAround()
		{
			// Only land journeys turn. Sea passages keep their direction.
			if (route.type == RouteType.land)
			{
				travelDir = travelDir * -1;
			}
		}
		
		// Helper Function "Position in Travel String"
		
		public string getMovementType()
		{
			
			if (route.type == RouteType.land)
			{
				var q = route.getRoadQ(percOnRoute);
				if (q.type == LandRouteType.mountain)
				{
					return "maptext_rt_mountain";
				}
				if (q.type == LandRouteType.forest)
				{
					return "maptext_rt_forest";
				}
				if (q.type == LandRouteType.swamp)
				{
					return "maptext_rt_swamp";
				}
				return "maptext_rt_road";
			} 
			return "maptext_rt_sea";

		}
		
		// debug helper 
		public override string ToString()
		{
			// Shown as a percentage truncated to two decimals: 0.123456 becomes 12.34.
			return "[Journey: "+getMovementType()+", Pos "+Mathf.Floor(percOnRoute*10000f)/100f+"%, Dir "+travelDir+", moving "+moving.ToString()+", route "+routeName+"]";
		}
		
	}

	
}
