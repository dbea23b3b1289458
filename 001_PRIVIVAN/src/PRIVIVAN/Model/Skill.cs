using System.Xml.Serialization;

namespace PRIVIVAN.Model {
	/// <summary>
	/// A character's value in one skill, weapon skill or spell. Only the name and the values are
	/// saved; the definition (type) is looked up by name in SkillDefinition.
	/// </summary>
	public abstract class Skill {
		public string skillname;
		public int val { get; set; }

		private SkillType _type;

		[XmlIgnore]
		public SkillType type {
			get {
				if (_type == null || _type.intname != skillname)
					_type = lookupType();
				return _type;
			}
		}

		protected virtual SkillType lookupType() {
			return SkillDefinition.skills[skillname];
		}
	}

	public class StandardSkill : Skill {
	}

	/// <summary>
	/// val is split into the attack and the parry share: pabonus is what atbonus leaves. Until
	/// atbonus is first set (on level-up, or when a save is read) it is the rounded-up half of val.
	/// </summary>
	public class WeaponSkill : Skill {
		private int? _atbonus;

		public int atbonus {
			get { return _atbonus.HasValue ? _atbonus.Value : (val + 1) / 2; }
			set { _atbonus = value; }
		}

		public int pabonus { get { return val - atbonus; } }
	}

	/// <summary>
	/// A spell. prepare builds the spell's executor (eff) for one cast; getModifier,
	/// setSpellSetting and exec work on it.
	/// </summary>
	public class MagicSkill : Skill {
		[XmlIgnore]
		public BaseMagicEffect eff;

		protected override SkillType lookupType() {
			return SkillDefinition.magicskills[skillname];
		}

		private MagicSkillType mtype { get { return (MagicSkillType)type; } }

		/// <summary>
		/// The spell group, which is also the magic school a class can choose.
		/// </summary>
		public int group { get { return type.groupid; } }

		public int range { get { return mtype.range; } }

		/// <summary>
		/// True when the range is the spell's value instead of range.
		/// </summary>
		public bool rangezfw { get { return mtype.rangezfw; } }

		/// <summary>
		/// The AE that the check takes. A spell with an executor charges its own cost when it takes
		/// effect, so the check takes nothing for it.
		/// </summary>
		public int calculateCost() {
			return mtype.hasExecutor ? 0 : mtype.cost;
		}

		/// <summary>
		/// Throws RPGException when the spell has no executor.
		/// </summary>
		public void prepare(int skillvalue, Character caster) {
			eff = mtype.executor(skillvalue, caster);
		}

		public int getModifier(Character target) {
			return eff.additionalModifier(target);
		}

		public void setSpellSetting(int setting) {
			eff.setting = setting;
		}

		public void exec(Dice.SkillRoll res, Character target, Character caster) {
			eff.caster = caster;
			eff.applyEffect(res, target);
		}
	}
}
