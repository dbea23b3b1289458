// TEMPORARY: replaced by the engine helper's core.
// Stand-in for the engine's component classes, only so that CraftyLocalization (a MonoBehaviour)
// compiles before the engine stand-in's core lands.
namespace UnityEngine
{
	public class Component : Object {}
	public class Behaviour : Component {}
	public class MonoBehaviour : Behaviour {}
}
