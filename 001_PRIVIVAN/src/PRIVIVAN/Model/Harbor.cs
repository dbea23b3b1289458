/*
 * Works out the ship offer for each sea passage out of a town and caches it in the party's
 * "harbor_passage_<passage>" building state until it expires. Every getter goes through
 * getPassageData, so the first call after expiry rolls a new ship, price, duration and name, and
 * later calls return that same offer. bookPassage charges the price and copies the offer into
 * "harbor_booked_<passage>". Journey reads that copy to get sea travel speed.
 */
using UnityEngine;
using System;

namespace PRIVIVAN.Model
{
	public class Harbor
	{
		private GlobalSettings.HarborSettings settings;
		private string currentTown;
		Party p; // shortcut pointer

		public Harbor(string ctown)
		{
			p = MCPIF.cp;
			currentTown = ctown;
			settings = GlobalSettings.harbor;
		}

		private BuildingState getPassageData(string passage)
		{
			string bname = "harbor_passage_" + passage;
			BuildingState bstate = p.getBuildingState(currentTown, bname);
			// A new offer is rolled when none exists or the stored one has expired.
			if (bstate.expires == null || bstate.expires < p.ctime)
			{
				if (!TravelRoute.repo.ContainsKey(passage))
				{
					throw new RPGException("Route " + passage + " unknown!");
				}
				// Example: with currentTime 12.4, the floor gives day 12, and the offer expires at
				// day 12 plus 33 hours.
				bstate.expires = new PRIVIVANTime(Mathf.Floor(p.currentTime) + PRIVIVANTime.oneHour * 33f); //expires 33 hours after the start of the current day
				TravelRoute route = TravelRoute.repo[passage];
				// High-sea routes shift the roll down by 3 and clamp at 0. With five ship types,
				// rolls 0 to 3 pick type 0 and roll 4 picks type 1.
				bstate.val1 = Mathf.Max(0,UnityEngine.Random.Range(0, settings.ships.Count)-(route.type==RouteType.highsea?3:0));
				var si = settings.ships[bstate.val1];
				float price = (p.ap.character.Count) * si.costpermile * (route.distance);
				// Rounded to tens. Example: 4 characters × 0.5 per mile × 100 miles = 200; times
				// 1.13 gives 226, and 22.6 rounds to 23, so the price is 230.
				bstate.val2 = Mathf.RoundToInt((price*settings.randompricemult)/10.0f)*10;
				float baseDuration = route.distance/si.basespeed;
				// Duration in days: distance divided by ship speed, then divided by the speed
				// multiplier.
				bstate.val3 = baseDuration/settings.randomspeedmult;
				Debug.Log("Journey distance: "+route.distance+", base speed "+si.basespeed+", baseduration: "+baseDuration+", final duration (in Days)"+bstate.val3); 
				bstate.valname = settings.randomshipname;
			}
			return bstate;
		}

		public String getShipName(string passage)
		{
			BuildingState ss = getPassageData(passage);
			return CraftyLocalization.Loca(ss.valname);
		}

		public String getShipType(string passage)
		{
			BuildingState ss = getPassageData(passage);
			return CraftyLocalization.Loca("hafen_ship_" + ss.val1);
		}

		public int getShipCost(string passage)
		{
			BuildingState ss = getPassageData(passage);
			return ss.val2;
		}
		
		public int getShipTime(string passage)
		{
			BuildingState ss = getPassageData(passage);
			// Days to hours. Example: 1.3 days gives 31.2, which rounds to 31.
			return Mathf.RoundToInt(ss.val3*24f); //val3 is in days
		}
		
		public void bookPassage(string passage)
		{
			BuildingState ss = getPassageData(passage);
			p.ap.changeWealth(-ss.val2);
			string bname = "harbor_booked_" + passage;
			BuildingState bb = p.getBuildingState(currentTown, bname);
			bb.copyFrom(ss);
		}


	}
}
