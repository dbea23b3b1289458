using System;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// The game clock: timestamp counts game days, 1.0 is one day and 0 is midnight of day 0.
	/// The calendar has 12 months of 30 days, then 5 nameless days (month 13), so a year has
	/// 365 days; weeks have 7 days. Seasons follow the months: 1-3 spring, 4-6 summer,
	/// 7-9 autumn, 10-12 and the nameless days winter. Only timestamp is saved.
	/// A class, not a struct, so callers can test an unset time against null.
	/// </summary>
	public class PRIVIVANTime {
		public const float oneHour = 1f / 24f;
		public const float oneMinute = oneHour / 60f;
		private const int daysPerYear = 365;
		private const int daysPerMonth = 30;

		public float timestamp { get; set; }

		public PRIVIVANTime() {
			timestamp = 0f;
		}

		public PRIVIVANTime(float ts) {
			timestamp = ts;
		}

		/// <summary>
		/// Midnight at the start of the current day.
		/// </summary>
		public float dateFraction { get { return Mathf.Floor(timestamp); } }

		/// <summary>
		/// Part of the day that has passed, 0 at midnight up to below 1.
		/// </summary>
		public float timeFraction { get { return timestamp - dateFraction; } }

		private int day { get { return Mathf.FloorToInt(timestamp); } }
		private int dayOfYear { get { return ((day % daysPerYear) + daysPerYear) % daysPerYear; } }

		/// <summary>
		/// Whole minutes since midnight; a hair of rounding slack keeps 8 * oneHour at 08:00.
		/// </summary>
		private int minuteOfDay { get { return Mathf.Min(24 * 60 - 1, Mathf.FloorToInt(timeFraction * 24f * 60f + 0.001f)); } }

		/// <summary>
		/// Setting the hour keeps the day and puts the clock on that full hour.
		/// </summary>
		[XmlIgnore]
		public int hour {
			get { return minuteOfDay / 60; }
			set { timestamp = dateFraction + value * oneHour; }
		}

		public int minute { get { return minuteOfDay % 60; } }

		public void AddHours(float h) {
			timestamp += h * oneHour;
		}

		private int year { get { return Mathf.FloorToInt((float)day / daysPerYear) + 1; } }

		/// <summary>
		/// 1 to 12, and 13 for the five nameless days at the end of the year.
		/// </summary>
		private int month { get { return dayOfYear / daysPerMonth + 1; } }

		private int dayOfMonth { get { return dayOfYear % daysPerMonth + 1; } }

		/// <summary>
		/// 1 to 7.
		/// </summary>
		public int weekday { get { return ((day % 7) + 7) % 7 + 1; } }

		/// <summary>
		/// 1 spring, 2 summer, 3 autumn, 4 winter.
		/// </summary>
		public int season { get { return Mathf.Min(4, (month - 1) / 3 + 1); } }

		/// <summary>
		/// The same day of the year on the earth calendar for the sky: the game year starts with
		/// spring, on the 21st of March.
		/// </summary>
		private DateTime earthDate { get { return new DateTime(2001, 3, 21).AddDays(dayOfYear); } }
		public int earthMonth { get { return earthDate.Month; } }
		public int earthDay { get { return earthDate.Day; } }

		/// <summary>
		/// Day, month and year, e.g. "14.4.1".
		/// </summary>
		public string date { get { return string.Format("{0}.{1}.{2}", dayOfMonth, month, year); } }

		/// <summary>
		/// Hours and minutes, e.g. "08:05".
		/// </summary>
		public string time { get { return string.Format("{0:00}:{1:00}", hour, minute); } }

		public static bool operator <(PRIVIVANTime a, PRIVIVANTime b) { return a.timestamp < b.timestamp; }
		public static bool operator >(PRIVIVANTime a, PRIVIVANTime b) { return a.timestamp > b.timestamp; }
		public static bool operator <=(PRIVIVANTime a, PRIVIVANTime b) { return a.timestamp <= b.timestamp; }
		public static bool operator >=(PRIVIVANTime a, PRIVIVANTime b) { return a.timestamp >= b.timestamp; }
	}
}
