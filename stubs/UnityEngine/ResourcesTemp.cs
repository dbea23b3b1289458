// TEMPORARY: replaced by the engine helper's core.
// Stand-in for the engine's Resources.Load(path, type): the typed load the model calls for
// portraits, added as a static extension because Resources.cs belongs to the engine helper.
namespace UnityEngine
{
	public static class ResourcesTemp
	{
		extension(Resources)
		{
			public static Object Load(string path, System.Type systemTypeInstance)
			{
				Object o = Resources.Load(path);
				return systemTypeInstance.IsInstanceOfType(o) ? o : null;
			}
		}
	}
}
