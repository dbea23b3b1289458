/*
 * Rolls and stores a one-day weather forecast. calcWeather resets the private temperature deltas
 * and then rolls cloud cover, wind, rain and temperature in that order, because each later step
 * reads what the earlier ones set. It finishes by mapping the result to uwsValue. updateWeather
 * makes one roll to decide which of those four parts to re-roll and keeps the rest, so a forecast
 * changes gradually from day to day. getTemp, getWeatherDesc and getTempDesc only read the stored
 * state and return a temperature or a localization key.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model {
	[Serializable]
	public class WeatherForecast {
		/// <summary>
		/// The order of these enums matters: calcUWSvalue compares the integer values of Wind,
		/// Cloud and Rain, so reordering or inserting members changes its results.
		/// </summary>
		public enum Cloud { none, some, many, closed }
		public enum Wind { none, light, soft, fresh, stiff, strong, storm }
		public enum Rain { none, light, normal, heavy }
		public enum Area { coast, mountain, general }

		public int tempNight = 0;
		public int tempDay = 0;
		public Wind wind = Wind.none;
		public Cloud cloud = Cloud.none;
		public Rain rain = Rain.none;

		/// <summary>
		/// XmlSerializer writes public members only, and uwsValue is marked XmlIgnore. After a
		/// saved forecast is loaded, these private fields and uwsValue keep their defaults until
		/// calcWeather runs again.
		/// </summary>
		private int tempDayDelta = 0;
		private int tempNightDelta = 0;
		private int lastSeason;

		[XmlIgnore]
		public int uwsValue { get; private set; }

		public WeatherForecast(){}

		/// <summary>
		/// Maps a cloud roll to a cover level: below 5 is none, 5 to 10 is some, 11 to 16 is many,
		/// and 17 and up is closed. A roll of 12 gives many.
		/// </summary>
		private void setCloudy(int roll){
			if ( roll < 5 ){
				cloud = Cloud.none;
			}else if ( roll < 11 ){
				cloud = Cloud.some;
			}else if ( roll < 17 ){
				cloud = Cloud.many;
			}else{
				cloud = Cloud.closed;
			}
			setCloudyTemp();
		}

		/// <summary>
		/// Assigns the base deltas rather than adding to them, so it must run before setWindyTemp
		/// adds its share. Cloud.many matches no branch and keeps the values calcWeather reset to
		/// 0.
		/// </summary>
		private void setCloudyTemp(){
			if ( cloud == Cloud.none ){
				tempDayDelta = 10;
				tempNightDelta = -10;
			}else if ( cloud == Cloud.some ){
				tempDayDelta = 5;
				tempNightDelta = -5;
			}else if ( cloud == Cloud.closed ){
				tempDayDelta = -5;
				tempNightDelta = 5;
			}
		}

		/// <summary>
		/// The fall table reaches storm sooner, at 18 and up instead of 20 and up. The roll already
		/// includes the area bonus, so a 14 at the coast becomes 15, which is stiff in either
		/// table.
		/// </summary>
		private void setWindy(int roll, bool isFall){
			if ( isFall ){
				if ( roll < 4 ){
					wind = Wind.none;
				}else if ( roll < 6 ){
					wind = Wind.light;
				}else if ( roll < 8 ){
					wind = Wind.soft;
				}else if ( roll < 10 ){
					wind = Wind.fresh;
				}else if ( roll < 15 ){
					wind = Wind.stiff;
				}else if ( roll < 18 ){
					wind = Wind.strong;
				}else {
					wind = Wind.storm;
				}
			}else{
				if ( roll < 5 ){
					wind = Wind.none;
				}else if ( roll < 8 ){
					wind = Wind.light;
				}else if ( roll < 11 ){
					wind = Wind.soft;
				}else if ( roll < 14 ){
					wind = Wind.fresh;
				}else if ( roll < 17 ){
					wind = Wind.stiff;
				}else if ( roll < 20 ){
					wind = Wind.strong;
				}else {
					wind = Wind.storm;
				}
			}
			setWindyTemp();
		}

		/// <summary>
		/// Adds to the deltas set by setCloudyTemp; soft and fresh wind change nothing. Calm
		/// weather raises both day and night by 4, and a storm lowers both by 6.
		/// </summary>
		private void setWindyTemp(){
			switch ( wind ){
			case Wind.none: 
				tempDayDelta += 4;
				tempNightDelta += 4;
				break;
			case Wind.light: 
				tempDayDelta += 2;
				tempNightDelta += 2;
				break;
			case Wind.stiff: 
				tempDayDelta -= 2;
				tempNightDelta -= 2;
				break;
			case Wind.strong:
				tempDayDelta -= 4;
				tempNightDelta -= 4;
				break;
			case Wind.storm: 
				tempDayDelta -= 6;
				tempNightDelta -= 6;
				break;
			}
		}

		/// <summary>
		/// atall decides whether it rains at all: never without clouds, and otherwise only when
		/// atall is at most 1, 4 or 10 for some, many or closed cover. howmuch then sets the amount
		/// against a wind-dependent range, and stronger wind lowers both limits. For example, cloud
		/// many, atall 3 and wind storm (limits 1 and 11) give heavy rain for howmuch 11 and normal
		/// rain for 6.
		/// </summary>
		private void setRain(int atall, int howmuch){
			rain = Rain.none;
			if ( cloud == Cloud.none ) return;
			if ( cloud == Cloud.some && atall > 1 ) return;
			if ( cloud == Cloud.many && atall > 4 ) return;
			if ( cloud == Cloud.closed && atall > 10 ) return;

			int min; int max;
			switch( wind ){
			case Wind.light: min = 9; max = 19; break;
			case Wind.soft: min = 7; max = 18; break;
			case Wind.fresh: min = 5; max = 17; break;
			case Wind.stiff: min = 3; max = 16; break;
			case Wind.strong: min = 2; max = 14; break;
			case Wind.storm: min = 1; max = 11; break;
			default: min = 12; max = 20; break;
			}
			if ( howmuch <= min ){
				rain = Rain.light;
			}else if ( howmuch >= max ){
				rain = Rain.heavy;
			}else{
				rain = Rain.normal;
			}
		}

		/// <summary>
		/// The day base is 20 in season 2, -5 in season 4 and 5 otherwise. For example, season 2
		/// with daydelta 1, no cloud and light wind gives tempDayDelta 12 and tempNightDelta -8.
		/// That makes tempDay 33, and with nightdelta 12 tempNight is 33 - 12 - 8 = 13.
		/// </summary>
		private void setTemp(int season, int daydelta, int nightdelta){
			switch ( season ){
			case 2: tempDay = 20 + daydelta + tempDayDelta; break;
			case 4: tempDay = -5 + daydelta + tempDayDelta; break;
			default: tempDay = 5 + daydelta + tempDayDelta; break;
			}
			tempNight = tempDay - nightdelta + tempNightDelta;
		}

		/// <summary>
		/// Uses the enum indices of the current wind, cloud and rain. With no rain and wind below
		/// strong (index 5), cover and wind choose one of 4, 5, 6, 8, 9 or 11. Little wind combined
		/// with little cover gives 10 in season 2 and 13 in season 3.
		/// </summary>
		private void calcUWSvalue(int season){
			int w = (int)wind; int c = (int)cloud; int r = (int)rain;
			uwsValue = -1;
			if ( rain == Rain.none && w < 5 ){
				if ( w < 2 && c < 2 ){
					if ( season == 2 ){
						uwsValue = 10;
					}else if ( season == 3 ){
						uwsValue = 13;
					}
				}else if ( c == 0 && w < 2 ){
					uwsValue = 7;
				}else if ( c == 0 ){
					uwsValue = 8;
				}else if ( c == 1 && w < 2 ){
					uwsValue = 4;
				}else if ( c == 1 && w < 4 ){
					uwsValue = 5;
				}else if ( c == 1 ){
					uwsValue = 6;
				}else if ( c == 2 ){
					uwsValue = 11;
				}else{
					uwsValue = 9;
				}
			}else if ( rain == Rain.light && season != 2 && w < 4 ){
				uwsValue = 1;
			}else if ( rain == Rain.heavy && w < 3 ){
				uwsValue = 12;
			}else if ( r < 3 && w < 4 ){
				uwsValue = 2;
			}else {
				uwsValue = 3;
			}

			// This is reached only for calm, nearly clear, dry weather in a season other than 2 or
			// 3, such as season 1 with wind none and cloud some. That case is logged and treated
			// as 11.
			if ( uwsValue == -1 ){
				Debug.LogWarning(String.Format("Missed a Weather condition: Wind {0} Cloud {1} Rain {2}", 
				                               wind, cloud, rain ));
				uwsValue = 11; //as a default
			}
		}



		/// <summary>
		/// Each do flag re-rolls one part, and a skipped part keeps its earlier value. When cloud
		/// or wind is skipped but temperature is re-rolled, their deltas are still rebuilt from the
		/// kept cloud and wind, so the new temperatures match them.
		/// </summary>
		public void calcWeather(int season, Area area, 
		                        bool doClouds = true, bool doWind = true, bool doTemp = true, bool doRain = true)
		{
			Dice d20 = new Dice("1W20");
			Dice d10 = new Dice("1W10");
			Dice d6 = new Dice("1W6");
			// getWeatherDesc reads lastSeason later to decide on snow.
			lastSeason = season;
			tempDayDelta = 0;
			tempNightDelta = 0;

			if ( doClouds ){
				setCloudy(d20.roll());
			}else if ( doTemp ){
				setCloudyTemp();
			}

			if ( doWind ){
				// Coast adds 1 and mountain adds 2 to the wind roll; season 3 selects the fall
				// table.
				int roll = d20.roll();
				if ( area == Area.coast ){
					roll++;
				}else if ( area == Area.mountain ){
					roll += 2;
				}

				setWindy(roll, season == 3);
			}else if ( doTemp ){
				setWindyTemp();
			}

			if ( doRain ){
				// Rain is rolled after clouds and wind because setRain reads both, and it uses two
				// separate rolls.
				setRain( d20.roll(), d20.roll() );
			}

			if ( doTemp ){
				// daydelta is the d6 roll minus 3, and nightdelta is the d10 roll plus 5, which is
				// the drop from day to night before tempNightDelta is applied.
				setTemp( season, d6.roll() - 3, d10.roll() + 5 );
			}

			// This runs even when every flag is false, so uwsValue always matches the kept parts.
			calcUWSvalue(season);


		}

		/// <summary>
		/// A single roll decides how much changes. In seasons 2 and 4 nothing changes below 10, and
		/// in other seasons below 5; higher rolls re-roll more parts, and the top rolls re-roll all
		/// four. Even when nothing is chosen, calcWeather still runs and updates lastSeason and
		/// uwsValue.
		/// </summary>
		public void updateWeather(int season, Area area){
			var doClouds = false;
			var doWind = false;
			var doTemp = false;
			var doRain = false;

			Dice d20 = new Dice("1W20");
			int roll = d20.roll();
			if ( season != 2 && season != 4 ){
				switch (roll) {
				case 5:
					doWind = true;
					break;
				case 6:
					doTemp = true;
					break;
				case 7:
					doRain = true;
					break;
				case 8:
				case 9:
					doClouds = true;
					doRain = true;
					break;
				case 10:
				case 11:
					doWind = true;
					doTemp = true;
					break;
				case 12:
				case 13:
					doWind = true;
					doRain = true;
					break;
				case 14:
				case 15:
					doRain = true;
					doTemp = true;
					break;
				case 16:
					doWind = true;
					doRain = true;
					doTemp = true;
					break;
				case 17:
					doClouds = true;
					doRain = true;
					doTemp = true;
					break;
				case 18:
					doWind = true;
					doRain = true;
					doClouds = true;
					break;
				case 19:
				case 20:
					doClouds = true;
					doWind = true;
					doRain = true;
					doTemp = true;
					break;
				}
			}else{
				switch (roll) {
				case 10:
					doWind = true;
					break;
				case 11:
					doTemp = true;
					break;
				case 12:
					doRain = true;
					break;
				case 13:
					doClouds = true;
					doRain = true;
					break;
				case 14:
					doWind = true;
					doTemp = true;
					break;
				case 15:
					doWind = true;
					doRain = true;
					break;
				case 16:
					doRain = true;
					doTemp = true;
					break;
				case 17:
					doWind = true;
					doRain = true;
					doTemp = true;
					break;
				case 18:
					doClouds = true;
					doRain = true;
					doTemp = true;
					break;
				case 19:
					doWind = true;
					doRain = true;
					doClouds = true;
					break;
				case 20:
					doClouds = true;
					doWind = true;
					doRain = true;
					doTemp = true;
					break;
				}
			}

			calcWeather(season, area, doClouds, doWind, doTemp, doRain);
		}
	
		/// <summary>
		/// timefraction is measured in PRIVIVANTime.oneHour units. The night value holds up to 2h
		/// and from 22h on, and the day value from 10h to 14h. In between, the temperature ramps
		/// linearly over 8 hours, so 6h gives the midpoint of night and day.
		/// </summary>
		public int getTemp(float timefraction){
			if ( timefraction <= PRIVIVANTime.oneHour * 2.0f || timefraction >= PRIVIVANTime.oneHour * 22.0f ){
				return tempNight;
			}else if ( timefraction >= PRIVIVANTime.oneHour * 10.0f && timefraction <= PRIVIVANTime.oneHour * 14.0f ){
				return tempDay;
			}else{
				float result;
				if ( timefraction < PRIVIVANTime.oneHour * 10.0f ){
					//warming up between 2 and 10
					result = Mathf.Lerp(tempNight, tempDay, (timefraction - 2.0f * PRIVIVANTime.oneHour)/(8.0f * PRIVIVANTime.oneHour));
				}else{
					// Cooling mirrors the warming branch from 14h to 22h. At 16h the factor is
					// 0.25, so with day 33 and night 13 the result is 28.
					result = Mathf.Lerp(tempDay, tempNight, (timefraction - 14.0f * PRIVIVANTime.oneHour)/(8.0f * PRIVIVANTime.oneHour));
				}
				return Mathf.RoundToInt(result);
			}
		}

		/// <summary>
		/// Converts the rounded Celsius value from getTemp, so 20 gives 68.
		/// </summary>
		public float getTempF(float timefraction){
			return 1.8f* getTemp(timefraction) + 32f;
		}

		public string getWeatherDesc(){
			// Sunny values 4 to 8 take precedence over strong wind; any other value with strong
			// wind or storm is reported as a storm.
			if ( uwsValue >= 4 && uwsValue <= 8 ){
				return "maptext_weather_sunny";
			}
			if ( wind == WeatherForecast.Wind.strong || wind == WeatherForecast.Wind.storm ){
				return "maptext_weather_storm";
			}

			switch ( uwsValue ){
			case 1: return "maptext_weather_fog";
			case 2: 
				// Snow replaces rain only when the forecast was last computed for season 4 and the
				// day temperature is 0 or below.
				if ( lastSeason == 4 && tempDay <= 0 ){
					return "maptext_weather_snow";
				}else{
					return "maptext_weather_rain";
				}
			case 3: 
			case 12: 
				if ( lastSeason == 4 && tempDay <= 0 ){
					return "maptext_weather_snow";
				}else{
					return "maptext_weather_heavyrain";
				}
			default: return "maptext_weather_cloudy";
			}
		}

		/// <summary>
		/// Below zero the key names a threshold: -20 and lower, -10 to -19, or -1 to -9. From zero
		/// up, integer division picks a ten-degree bracket capped at 40, so 37 gives
		/// maptext_temp_30 and 55 gives maptext_temp_40.
		/// </summary>
		public string getTempDesc(int temp){
			if ( temp < 0 ){
				if ( temp <= -20 ){
					return "maptext_temp_minus20";
				}else if ( temp <= -10 ){
					return "maptext_temp_minus10";
				}else{
					return "maptext_temp_below0";
				}
			}else{
				var bracket = Mathf.Min(4, temp / 10);
				return String.Format("maptext_temp_{0}", bracket * 10);
			}
		}

	}

}
