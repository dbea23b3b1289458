using static PRIVIVAN.Dice;
using PRIVIVAN.Model;


namespace PRIVIVAN.Model.MagicEffect
{
	public class Ignifaxius : BaseMagicEffect
	{
		
		public Ignifaxius(int skill, Character _caster) : base (skill, _caster) {
			setting = 1;
			cost = 0;
		}

		public override bool needSettings { get { return true; } }

		public override int setMin { get { return 1; } }

		public override int setMax { get { return sk; } }

		public override string settingsText { get { return "spelltxt_igni"; } }

		public override void applyEffect(SkillRoll res, Character chara)
		{

			// Rolls setting six-sided dice; the total is both the fire damage and the AsP price,
			// e.g. setting 3 rolling 2+5+4 gives 11.
			Dice d = new Dice (6, 0, setting);
			cost = d.roll ();  // number of damage and ASP

			casterDamage = 0; // overcost caster damage

			// check whether enough AsP are availible
			int avAE = caster.attr ("cAE");



			// When the roll exceeds the remaining AsP, all AsP are spent and the shortfall hurts
			// the caster, e.g. cost 11 with 4 AsP gives 7 caster damage.
			if (cost > avAE) {
				logDice(string.Format("Roll {0}W6 = {1}, but just {2}ASP left, bad for the caster!", setting, cost, avAE)); 
				// Must be read before cAE is zeroed on the next lines, or the overcost would equal
				// the whole cost.
				casterDamage = cost - caster.attr ("cAE"); // overcost caster damage
				effectiveCost = caster.attr ("cAE");  // cost that is actually depleted from caster AE
				caster.attribs ["cAE"].val = 0;
				caster.dealDamage("Ignifaxius overdamage", casterDamage, Damagetype.mental, true); // caster damage ingores AT/PA/RS
			} else {
				logDice(string.Format("Roll {0}W6 = {1}Damage/ASP, success", setting, cost));
				caster.attribs ["cAE"].val -= cost;
				effectiveCost = cost;
			}

			// The target takes the full roll even when the caster could not pay it all.
			targetDamage = cost;
			chara.dealDamage ("Ignifaxius", targetDamage, Damagetype.magical, true);
		}
	}
}
