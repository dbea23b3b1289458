// Stand-in for the engine's script attributes: RequireComponent (honoured by AddComponent: the
// required components are added first), SerializeField (honoured by Instantiate and the scene
// filling), ExecuteInEditMode and AddComponentMenu (editor matters: nothing to do here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;

		public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public readonly string menuName;

		public AddComponentMenu(string menuName) { this.menuName = menuName; }
	}
}
