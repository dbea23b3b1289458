/*
 * Applies a fixed-cost spell: the constructor sets cost to 7, and applyEffect logs res.restskill,
 * copies cost into effectiveCost and lowers caster cAE by it.
 */
using static PRIVIVAN.Dice;
using PRIVIVAN.Model;


namespace PRIVIVAN.Model.MagicEffect
{
	public class Sanftmut : BaseMagicEffect
	{
		
		public Sanftmut(int skill, Character _caster) : base (skill, _caster) {
			cost = 7;
		}

		public override void applyEffect(SkillRoll res, Character chara)
		{
			casterDamage = 0; // overcost damage for caster, no logic.
			effectiveCost = cost;

			logDice(string.Format("Casting Sanftmut with Duration/Strength ZfP* {0}", res.restskill));

			caster.attribs ["cAE"].val -= effectiveCost;
		}
	}
}
