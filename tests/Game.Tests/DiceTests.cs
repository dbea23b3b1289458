/*
 * Checks Dice's skill, attribute and battle rolls and its dice codes. Find tries seeds 0, 1, 2 and
 * so on for UnityEngine.Random until a roll matches, so a test can get exact dice without knowing
 * which seed gives them. The roll it returns is the one made with that seed.
 */
using System;
using PRIVIVAN;
using Xunit;
using static PRIVIVAN.Dice;

namespace Game.Tests
{
	public class DiceTests
	{
		/// <summary>
		/// Seeds the random generator until roll gives dice that match, and returns that roll.
		/// </summary>
		static T Find<T>(Func<T> roll, Func<T, bool> match)
		{
			// The loop has no upper bound and returns the first matching roll.
			for (int seed = 0; ; seed++) {
				UnityEngine.Random.seed = seed;
				T r = roll();
				if (match(r))
					return r;
			}
		}

		[Fact]
		public void SkillRollCountsOnesAndTwentiesBeforeTheSkill()
		{
			Func<SkillRoll> roll = () => Dice.rollSkill(12, 13, 14, 5, 0);
			// How many of the three dice show v.
			int Count(SkillRoll r, int v) { return (r.r1 == v ? 1 : 0) + (r.r2 == v ? 1 : 0) + (r.r3 == v ? 1 : 0); }

			// Two ones succeed whatever the twenty shows, and the full skill of 5 is left.
			SkillRoll two1 = Find(roll, r => Count(r, 1) == 2 && Count(r, 20) == 1);
			Assert.Equal(RollResult.autosuccess, two1.res);
			Assert.Equal(5, two1.restskill);
			Assert.Equal(RollResult.criticalsuccess, Find(roll, r => Count(r, 1) == 3).res);
			// Two twenties fail and mark a bad fail; three twenties are critical.
			SkillRoll two20 = Find(roll, r => Count(r, 20) == 2);
			Assert.Equal(RollResult.autofailure, two20.res);
			Assert.True(two20.isBadFail);
			Assert.Equal(RollResult.criticalfailure, Find(roll, r => Count(r, 20) == 3).res);

			// 14,10,16 against 12,13,14 use 2 and 2 points of the skill: 1 is left
			SkillRoll used = Find(roll, r => r.r1 == 14 && r.r2 == 10 && r.r3 == 16);
			Assert.Equal(RollResult.success, used.res);
			Assert.Equal(1, used.restskill);
			// a modifier of -2 leaves too few points for the same dice
			SkillRoll harder = Find(() => Dice.rollSkill(12, 13, 14, 5, -2), r => r.r1 == 14 && r.r2 == 10 && r.r3 == 16);
			Assert.Equal(RollResult.failure, harder.res);
			Assert.False(harder.isSuccess);
		}

		[Fact]
		public void AttributeRollConfirmsItsOnesAndTwentiesWithTheModifier()
		{
			Func<SingleRoll> roll = () => Dice.rollAttribute(10, 2);
			// The target is 10 + 2 = 12: a 12 succeeds and a 13 fails, and a 1 or 20 is confirmed
			// by a second roll against the same 12.
			Assert.Equal(RollResult.criticalsuccess, Find(roll, r => r.roll == 1 && r.confirm == 12).res);
			SingleRoll unconfirmed = Find(roll, r => r.roll == 1 && r.confirm == 13);
			Assert.Equal(RollResult.autosuccess, unconfirmed.res);
			Assert.False(unconfirmed.isSuccess);
			Assert.Equal(RollResult.autofailure, Find(roll, r => r.roll == 20 && r.confirm == 12).res);
			Assert.Equal(RollResult.criticalfailure, Find(roll, r => r.roll == 20 && r.confirm == 13).res);
			Assert.Equal(RollResult.success, Find(roll, r => r.roll == 12).res);
			Assert.Equal(RollResult.failure, Find(roll, r => r.roll == 13).res);
		}

		[Fact]
		public void BattleRollFailsOnlyOnTwentyAndConfirmsWithoutTheModifier()
		{
			Func<SingleRoll> roll = () => Dice.rollBattle(10, 5);
			// The target is 10 + 5 = 15, yet the confirm roll uses the 10 alone: a 20 confirmed by
			// 11 is critical, and a 1 needs 10 or less.
			Assert.Equal(RollResult.criticalfailure, Find(roll, r => r.roll == 20 && r.confirm == 11).res);
			Assert.Equal(RollResult.autofailure, Find(roll, r => r.roll == 20 && r.confirm == 10).res);
			// a 19 hits a target of 19 or more
			Assert.Equal(RollResult.success, Find(() => Dice.rollBattle(15, 4), r => r.roll == 19).res);
			Assert.Equal(RollResult.criticalsuccess, Find(roll, r => r.roll == 1 && r.confirm == 10).res);
			Assert.Equal(RollResult.autosuccess, Find(roll, r => r.roll == 1 && r.confirm == 11).res);
			Assert.Equal(RollResult.success, Find(roll, r => r.roll == 15).res);
			Assert.Equal(RollResult.failure, Find(roll, r => r.roll == 16).res);
		}

		[Fact]
		public void DiceCodesReadCountTypeAndSignedModifier()
		{
			Dice d = new Dice("2W6-1");
			Assert.Equal(new[] { 2, 6, -1 }, new[] { d.count, d.dietype, d.modifier });
			// 2W6-1 ranges from 2 - 1 = 1 to 12 - 1 = 11.
			Assert.Equal(1, d.rangeL);
			Assert.Equal(11, d.rangeU);
			// A code with no dice gives a fixed value.
			Assert.Equal(-4, new Dice("-4").roll());
		}
	}
}
