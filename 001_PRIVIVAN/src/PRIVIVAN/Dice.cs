/*
 * Models a dice expression as a count of dice, a die size and a flat modifier, built from
 * integers, a text code or XML, and rolls it with Unity's random generator. Static helpers resolve
 * d20 checks: a three-die skill check that spends a skill-point pool to cover shortfalls, and
 * single-die battle and attribute rolls where a natural 1 or 20 triggers a confirmation roll.
 * Check outcomes come back as SkillRoll or SingleRoll structs carrying a RollResult.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace PRIVIVAN
{
	public class Dice
	{
		public int 	dietype;
		public int 	modifier;
		public int 	count;

		public Dice(int dt, int mod = 0, int count = 1)
		{
			init(dt, mod, count);
		}

		public void init(int dt, int mod = 0, int count = 1)
		{
			this.dietype = dt;
			this.modifier = mod;
			this.count = count;
		}

		public Dice(XmlReader rd)
		{
			// Convert.ToInt32 turns a missing (null) attribute into 0, but a non-numeric attribute
			// throws FormatException.
			init(Convert.ToInt32(rd.GetAttribute("dietype")),
			     Convert.ToInt32(rd.GetAttribute("mod")),
			     Convert.ToInt32(rd.GetAttribute("diecnt")));
		}

		/// <summary>
		/// The order of precedence is the "amount" attribute, then the inner text, then the three
		/// separate attributes. If none is present the dice become 0,0,0, and a null node leaves
		/// every field at its default of zero.
		/// </summary>
		public Dice(XmlNode rd)
		{
			Boolean found = true;
			if (rd != null)
			{
				if (rd.Attributes["amount"] != null)
				{
					this.parse(rd.Attributes["amount"].Value);
				} else if (rd.InnerText != "") {
					this.parse(rd.InnerText);
				} else if (rd.Attributes["dietype"] != null || rd.Attributes["mod"] != null || rd.Attributes["diecnt"] != null) {
					init(XmlTools.tryGetAttributeInt(rd.Attributes["dietype"], 0, true),
					     XmlTools.tryGetAttributeInt(rd.Attributes["mod"], 0, true),
					     XmlTools.tryGetAttributeInt(rd.Attributes["diecnt"], 0, true)
					);
				} else {
					found = false;
				}
			}

			if (!found) {
				init(0,0,0);
			}
		}

		public Dice(string code)
		{
			parse(code);
		}

		public void parse(string code)
		{
			// Only uppercase 'W', '+' and '-' separate the parts, and the operators are dropped.
			// For example "2W6+3" gives ["2","6","3"], so count 2, dietype 6, modifier 3. "3W6"
			// gives count 3 and dietype 6, and "5" gives only a modifier. Any other number of
			// blocks leaves the fields unchanged.
			string[] blocks = code.Split(new char[] {'W','+','-'}, StringSplitOptions.RemoveEmptyEntries);

			if (blocks.Length == 3)
			{
				try
				{
					init(Convert.ToInt32(blocks[1]), Convert.ToInt32(blocks[2]), Convert.ToInt32(blocks[0]));
				} catch (FormatException e) {
					Debug.LogWarning("Failed converting Dice.3 ["+blocks[1]+","+blocks[2]+","+blocks[0]+"]");
					// The dice are zeroed before the exception is rethrown, so a caller that
					// catches it holds an all-zero dice.
					init(0,0,0);
					throw e;
				}


			} else if (blocks.Length == 2)
			{
				try
				{
					init(Convert.ToInt32(blocks[1]), 0,	 Convert.ToInt32(blocks[0]));
				} catch (FormatException e) {
					Debug.LogWarning("Failed converting Dice.2 ["+blocks[1]+","+blocks[0]+"]");
					init(0,0,0);
					throw e;
				}

			} else if (blocks.Length == 1) {
				try
				{
					dietype = 0;
					count = 0;
					modifier = Convert.ToInt32(blocks[0]);
				} catch (FormatException e) {
					Debug.LogWarning("Failed converting Dice.1 ["+blocks[0]+"]");
					init(0,0,0);
					throw e;
				}
			}

			// Any '-' in the code negates the parsed modifier. For example "1W20-2" yields a
			// modifier of 2, which becomes -2 here.
			if (code.Contains("-"))
			{
				this.modifier *= -1;
			}

		}


		public int roll()
		{
			int dice_result = 0;
			for (int i=0; i < count; i++)
			{
				// Random.Range with int arguments excludes the upper bound, so each die gives
				// 1..dietype. A count of 0 returns just the modifier.
				dice_result += UnityEngine.Random.Range(1, dietype+1);
			}
			dice_result += this.modifier;

			return dice_result;
		}

		public int rangeL{
			get {
				// rangeL is the lowest total, with every die showing 1, and rangeU the highest,
				// each clamped at 0. For 2W6-3 that gives max(0,2-3)=0 and max(0,12-3)=9.
				return Mathf.Max(0, count+this.modifier);
			}
		}

		public int rangeU{
			get {
				return Mathf.Max(0, count*dietype+this.modifier);
			}
		}

		public static int roll(int xdt, int mod = 0, int count = 1)
		{
			Dice dice = new Dice(xdt, mod, count);
			return dice.roll();
		}

		public static int roll(XmlReader rd)
		{
			try {
				int xdt 	= System.Convert.ToInt32(rd.GetAttribute("dietype"));
				int xmod 	= System.Convert.ToInt32(rd.GetAttribute("mod"));
				int xdice 	= System.Convert.ToInt32(rd.GetAttribute("diecnt"));

				return Dice.roll(xdt, xmod, xdice);
			} catch (Exception e) {
				Debug.Log(e);
				return 0;
			}
		}

		public enum RollResult
		{
			criticalsuccess,
			autosuccess,
			success,
			failure,
			autofailure,
			criticalfailure
		}

		public struct SkillRoll
		{
			public Int32 r1;
			public Int32 r2;
			public Int32 r3;

			public Int32 restskill;

			public RollResult res;


			public Boolean isSuccess
			{
				get {
					return res == RollResult.success ||
						res == RollResult.autosuccess||
						res == RollResult.criticalsuccess;
				}
			}

			public Boolean isBadFail
			{
				get {
					return res == RollResult.autofailure ||
						res == RollResult.criticalfailure;
				}
			}
		}

		public static SkillRoll rollSkill(int a1, int a2, int a3, int skillvalue, int mod)
		{

			// Each of the three d20 is compared against the attribute in the same position, a1 to
			// a3.
			Dice d20 = new Dice(20,0,1);
			SkillRoll result = default(SkillRoll);

			//--------------------------------
			// 1. Three d20 rolls
			//--------------------------------
			result.r1 = d20.roll();
			result.r2 = d20.roll();
			result.r3 = d20.roll();
			result.restskill = 0;

			//--------------------------------
			// 2. Counting Twenties and Ones
			//--------------------------------
			int iOnes = 0;
			int iTwenties = 0;
			if (result.r1 == 20) iTwenties++;
			if (result.r2 == 20) iTwenties++;
			if (result.r3 == 20) iTwenties++;

			if (result.r1 == 1) iOnes++;
			if (result.r2 == 1) iOnes++;
			if (result.r3 == 1) iOnes++;


			//--------------------------------
			// 3. Automatic Hit checks
			//--------------------------------
			if (iOnes == 2) {
				// With three dice, two ones and two twenties cannot occur together, so the order
				// of these checks does not matter. On an automatic success restskill is the full
				// skill value (at least 0), regardless of attributes and mod.
				result.restskill = Mathf.Max(0, skillvalue);
				result.res = RollResult.autosuccess;

			}else if (iOnes == 3) {
				result.restskill =  Mathf.Max(0, skillvalue);
				result.res = RollResult.criticalsuccess;

			}else if (iTwenties == 2) {
				result.restskill =  0;
				result.res = RollResult.autofailure;

			}else if (iTwenties == 3) {
				result.restskill = 0;
				result.res = RollResult.criticalfailure;
			}else {

				//--------------------------------
				// Normal or modified success/failure
				//--------------------------------
				var aDice = new int[3]{result.r1, result.r2, result.r3};
				var aAttribs = new int[3]{a1, a2, a3};

				// iOverwork is the pool of skill points plus mod that pays for dice rolled above
				// their attribute. For example, with skill 5, mod 0, attributes 12/12/12 and rolls
				// 10/14/15, the shortfalls are -2 and -3. The pool drops from 5 to 3 to 0 without
				// going negative, so the check succeeds with restskill max(0,5-5)=0.
				int iOverwork = skillvalue + mod;
				int iSkillUsed = 0;
				var bFailure = false;

				for (int i=0; i < 3; i++) {
					int diceroll = aDice[i];
					int attrval = aAttribs[i];

					int remain_v = attrval - diceroll;

					// If the pool starts negative (mod below -skill), a die under its attribute
					// pays the debt back, capped at 0. For example, a pool of -3 with a remainder
					// of 4 gives min(0,1)=0.
					if (remain_v >= 0) {
						//Resultwert ist positiv
						if (iOverwork < 0) {
							//Ueberschussrest wird ab bleibend verhindert
							iOverwork = Mathf.Min(0, iOverwork + remain_v);
						}
					} else {
						// Every shortfall is added to iSkillUsed. A pool of exactly 0 or less
						// cannot absorb it, so any such shortfall fails.
						iSkillUsed += remain_v;
						if (iOverwork > 0) {
							//0-falls überaus gewürfelt wurde, -x falls knapp vorbei

							iOverwork = iOverwork + remain_v;
							//Punktabzug zum verplanen

							if (iOverwork < 0) {
								//Überzogen
								bFailure = true;
							}

						} else {
							bFailure = true;
						}
					}
				}

				// On failure restskill stays at the 0 set before the rolls.
				if (bFailure) {
					result.res = RollResult.failure;
				} else {
					// The leftover uses only skillvalue and the summed shortfalls; mod affects
					// pass or fail but not this value.
					result.restskill =  Mathf.Max(0, skillvalue +  iSkillUsed);
					result.res = RollResult.success;
				}
			}

			return result;
		}

		//Melee, Ranged, Unarmored, Parry,
		//IC Abilities, Spells
		public struct SingleRoll
		{
			public Int32 roll;
			public int confirm;

			public RollResult res;


			/// <summary>
			/// Unlike SkillRoll, autosuccess does not count as a success here, and only
			/// criticalfailure counts as a bad fail.
			/// </summary>
			public Boolean isSuccess
			{
				get {
					return	res == RollResult.success ||
						res == RollResult.criticalsuccess;
				}
			}

			public Boolean isBadFail
			{
				get {
					return res == RollResult.criticalfailure;
				}
			}
		}

		/// <summary>
		/// On a natural 1 the confirmation also ignores mod. A normal roll succeeds when it is at
		/// most basetgt+mod. For example, basetgt 12, mod -2 and a roll of 11 fails because 11 &gt;
		/// 10.
		/// </summary>
		public static SingleRoll rollBattle(int basetgt, int mod = 0)
		{
			Dice d20 = new Dice(20,0,1);
			SingleRoll result = default(SingleRoll);

			//--------------------------------
			// 1. dice roll
			//--------------------------------
			result.roll = d20.roll();

			//--------------------------------
			// Automatic Hit checks
			//--------------------------------

			//1 - Crit
			//20 - Auto
			if (result.roll == 20) {
				// Only a natural 20 fails automatically. This confirmation compares against basetgt
				// without mod, whereas rollAttribute adds mod.
				result.confirm = d20.roll();

				if (result.confirm > basetgt) {
					result.res = RollResult.criticalfailure;
				}else {
					result.res = RollResult.autofailure;
				}

			} else if (result.roll == 1) {
				result.confirm = d20.roll();

				if (result.confirm <= basetgt) {
					result.res = RollResult.criticalsuccess;
				}else {
					result.res = RollResult.autosuccess;
				}

			} else if (result.roll <= basetgt + mod) {
					result.res = RollResult.success;
			}else {
				result.res = RollResult.failure;
			}

			return result;
		}

		/// <summary>
		/// The automatic result is set first and is only upgraded to critical by the confirmation
		/// roll, which here does include mod. For example, with basetgt 10 and mod 3, a natural 1
		/// followed by a 13 is a critical success.
		/// </summary>
		public static SingleRoll rollAttribute(int basetgt, int mod = 0)
		{
			Dice d20 = new Dice(20,0,1);
			SingleRoll result = default(SingleRoll);

			//--------------------------------
			// 1. dice roll
			//--------------------------------
			result.roll = d20.roll();

			//--------------------------------
			// Automatic Hit checks
			//--------------------------------
			if (result.roll == 20) {
				result.res = RollResult.autofailure;
				result.confirm = d20.roll();

				if (result.confirm > basetgt + mod) {
					result.res = RollResult.criticalfailure;
				}

			} else if  (result.roll == 1) {
				result.res = RollResult.autosuccess;
				result.confirm = d20.roll();

				if (result.confirm <= basetgt + mod) {
					result.res = RollResult.criticalsuccess;
				}

			} else if (result.roll <= basetgt + mod) {

					result.res = RollResult.success;

			}else {
				result.res = RollResult.failure;
			}

			return result;
		}
	}
}
