using UnityEngine;

using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Weapon definition; its base BF feeds the wear state of carried items.
	/// </summary>
	public class WeaponDefinition:ItemDefinition, IItemBreakable {
		protected string _skill;
		protected int _pa; // PA modifier if weapon is WIELDED
		protected int _at; // AT modifier if weapon is WIELDED
		protected int _bf; // Base BF of a new weapon
		protected int _kkfrom; // When does KK become relevant for extra damage?
		protected int _kkevery; // How steep (or shallow... whatever) is the increase in damage from str?
		protected int _minkk;
		protected Dice _basedamage; // Damage without KK
		public string skill { get {return _skill;} }
		public int at { get {return _at;} }
		public int pa { get {return _pa;} }
		public int kkfrom { get {return _kkfrom;} }
		public int kkevery { get {return _kkevery;} }
		public int baseBF { get { return _bf; } }
		public Dice damage { get { return _basedamage;}}


		public WeaponDefinition() {
		}

		public override void load(XmlNode oneitem) {
			base.load(oneitem);
			XmlNode weapon=oneitem.SelectSingleNode("weapon");
			_skill=XmlTools.tryGetAttribute(weapon.Attributes["skill"], "");
			_bf=XmlTools.tryGetAttributeInt(weapon.Attributes["bf"], 0);
			_at=XmlTools.tryGetAttributeInt(weapon.Attributes["at"], 0);
			_pa=XmlTools.tryGetAttributeInt(weapon.Attributes["pa"], 0);
			_minkk=XmlTools.tryGetAttributeInt(weapon.Attributes["minkk"], 0);
			_kkfrom=XmlTools.tryGetAttributeInt(weapon.Attributes["kkfrom"], 0);
			_kkevery=XmlTools.tryGetAttributeInt(weapon.Attributes["kkevery"], 0);
			// Damage dice are read from the weapon node itself.
			_basedamage=new Dice(weapon);
			if  (_at!=0)
				_effects.Add(new ItemEffect("equip","AT",_at,_origid));
			if  (_pa!=0)
				_effects.Add(new ItemEffect("equip","PA",_pa,_origid));
		}
		/// <summary>
		/// Returns 0 below the minimum KK. From kkfrom on it adds 1 plus one per kkevery points,
		/// e.g. from 14 every 3 at KK 18 adds 2. A kkevery of 0 there divides by zero.
		/// </summary>
		public int rollDamage(int kk) {
			if (kk<_minkk) return 0;
			int extra=0;
			if (_kkfrom>0 && kk>=_kkfrom)
				extra=1 + ((kk-_kkfrom)/_kkevery);
			int dmg=_basedamage.roll();
			return dmg+extra;
		}
	}
}
