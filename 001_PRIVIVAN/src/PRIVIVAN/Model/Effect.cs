using System.Xml.Serialization;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Anything on a character that changes its values: effects maps a modifier key (an attribute,
	/// a skill, magicshield, regeneratele, ...) to the amount it adds.
	/// </summary>
	public abstract class Effect {
		public virtual string intname { get; set; }

		[XmlIgnore]
		public abstract SerializableStringDictionary<int> effects { get; }
	}
}
