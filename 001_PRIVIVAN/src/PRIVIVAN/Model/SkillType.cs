using System;
using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// The definition of one skill or weapon skill: its name, list group and the three attributes
	/// its check is rolled against.
	/// </summary>
	public class SkillType {
		public string intname;
		public string langid;
		public int groupid;
		public BaseType sktype;
		public string attrib1, attrib2, attrib3;

		/// <summary>
		/// Reads @id, @langid (default: the id), @group, @type (a BaseType name) and
		/// @attrib1..@attrib3.
		/// </summary>
		public SkillType(XmlNode x, BaseType defaulttype) {
			intname = XmlTools.tryGetAttribute(x.Attributes["id"], "");
			langid = XmlTools.tryGetAttribute(x.Attributes["langid"], intname);
			groupid = XmlTools.tryGetAttributeInt(x.Attributes["group"], 0);
			sktype = (BaseType)Enum.Parse(typeof(BaseType), XmlTools.tryGetAttribute(x.Attributes["type"], defaulttype.ToString()));
			attrib1 = XmlTools.tryGetAttribute(x.Attributes["attrib1"], "");
			attrib2 = XmlTools.tryGetAttribute(x.Attributes["attrib2"], "");
			attrib3 = XmlTools.tryGetAttribute(x.Attributes["attrib3"], "");
		}

		public string getLoca() {
			return CraftyLocalization.Loca("text_" + langid);
		}

		/// <summary>
		/// The check's attributes in short form, e.g. "KL/IN/FF".
		/// </summary>
		public string getCheck() {
			CraftyLocalization cl = CraftyLocalization.instance;
			return string.Format("{0}/{1}/{2}", cl.GetAttrib(attrib1, true), cl.GetAttrib(attrib2, true), cl.GetAttrib(attrib3, true));
		}
	}

	/// <summary>
	/// The definition of a spell. Its effect is done by the class named in @executor in
	/// PRIVIVAN.Model.MagicEffect; a spell without one (used by checks only) cannot be cast in
	/// battle or camp.
	/// </summary>
	public class MagicSkillType : SkillType {
		public string origin;
		public bool ismelee;
		public bool isbattle;
		public int cost;
		public string visual;
		public int anim;
		public int range;
		public bool rangezfw;
		private Type executorclass;

		/// <summary>
		/// Reads besides SkillType's attributes @origin, @melee, @battle ("true"), @cost (AE),
		/// @visual (battle effect), @anim (cast animation, 1 standard), @range, @rangezfw ("true")
		/// and @executor (class name).
		/// </summary>
		public MagicSkillType(XmlNode x) : base(x, BaseType.magie) {
			origin = XmlTools.tryGetAttribute(x.Attributes["origin"], "");
			ismelee = XmlTools.tryGetAttribute(x.Attributes["melee"], "false") == "true";
			isbattle = XmlTools.tryGetAttribute(x.Attributes["battle"], "false") == "true";
			cost = XmlTools.tryGetAttributeInt(x.Attributes["cost"], 0);
			visual = XmlTools.tryGetAttribute(x.Attributes["visual"], "");
			anim = XmlTools.tryGetAttributeInt(x.Attributes["anim"], 1);
			range = XmlTools.tryGetAttributeInt(x.Attributes["range"], 1);
			rangezfw = XmlTools.tryGetAttribute(x.Attributes["rangezfw"], "false") == "true";
			string ex = XmlTools.tryGetAttribute(x.Attributes["executor"], "");
			if (ex != "") {
				executorclass = Type.GetType("PRIVIVAN.Model.MagicEffect." + ex);
				if (executorclass == null || !typeof(BaseMagicEffect).IsAssignableFrom(executorclass))
					throw new RPGException("Spell " + intname + ": executor " + ex + " unknown");
			}
		}

		public bool hasExecutor { get { return executorclass != null; } }

		/// <summary>
		/// A new effect of this spell for one cast; throws RPGException for a spell without one.
		/// </summary>
		public BaseMagicEffect executor(int skill, Character caster) {
			if (executorclass == null)
				throw new RPGException("spell " + intname + " has no effect");
			return (BaseMagicEffect)Activator.CreateInstance(executorclass, skill, caster);
		}
	}
}
