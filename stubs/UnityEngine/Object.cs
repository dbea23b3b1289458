// Stand-in for the engine's Object: the base of everything the engine owns.
// A destroyed object compares equal to null, as the scripts expect.
namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool destroyed;

		public string name { get { return _name; } set { _name = value ?? ""; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
	}
}
