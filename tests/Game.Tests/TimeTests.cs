/*
 * Checks the game clock and what it drives. PRIVIVANTime turns a float count of days into date,
 * time and season and back, while the two world tests run a live game to see that a sleep does not
 * carry into a new game and that the town sky follows the weather forecast.
 */
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TimeTests
	{
		[Fact]
		public void GameClockCountsDaysIntoCalendarAndHours()
		{
			// 103 whole days are three 30-day months and 13 days, so this is day 14 of month 4;
			// 0.375 of a day is 9 hours.
			PRIVIVANTime t = new PRIVIVANTime(103.375f);
			Assert.Equal("14.4.1", t.date);
			Assert.Equal("09:00", t.time);
			Assert.Equal(2, t.season);
			// the five nameless days close the year in winter
			Assert.Equal("5.13.1", new PRIVIVANTime(364.5f).date);
			Assert.Equal(4, new PRIVIVANTime(364.5f).season);
			Assert.Equal("1.1.2", new PRIVIVANTime(365f).date);

			// Setting the hour keeps the day and rebuilds the timestamp as 103 plus 20 hours.
			t.hour = 20;
			Assert.Equal(103f + 20 * PRIVIVANTime.oneHour, t.timestamp, 4);
			// Six hours from 20:00 pass midnight into day 15.
			t.AddHours(6);
			Assert.Equal("15.4.1 02:00", t.date + " " + t.time);
			Assert.True(new PRIVIVANTime(1f) < t && t <= new PRIVIVANTime(t.timestamp));
		}

		[Fact]
		public void ASleepLeftForTheMainMenuDoesNotGoOnInTheNextGame()
		{
			World.NewGameWithParty();
			World.Run("click menu_23", "click menu_49", "type input 10", "wait 3", "key Escape", "click btExit", "click btNewGame", "frames 10");
			float t = MCP.currentTime;
			World.Run("wait 10");
			// In town 60 waits make about one hour, so 10 waits at normal pace add about a sixth
			// of an hour; a sleep still running would add far more than the quarter hour allowed.
			Assert.InRange(MCP.currentTime - t, 0f, 0.25f * PRIVIVANTime.oneHour);
		}

		[Fact]
		public void TheTownsTemperatureFollowsAForecastAFewDegreesAway()
		{
			World.NewGameWithParty();
			UniStormWeatherSystem sky = ((TownView)MCP.mInst.currentLocation).usws;
			float before = sky.temperature;
			// a forecast 3 degrees Celsius (5.4 Fahrenheit) warmer all day
			MCP.cp.weather.tempDay = MCP.cp.weather.tempNight = MCP.cp.weather.getTemp(MCP.cTime.timeFraction) + 3;
			World.Run("wait 5");
			Assert.True(sky.temperature >= before + 4, "the sky warms by 5.4 degrees");
			// The sky holds the forecast in Fahrenheit, rounded to a whole degree.
			Assert.Equal(Mathf.RoundToInt(MCP.cp.weather.getTempF(MCP.cTime.timeFraction)), sky.temperature);
		}
	}
}
