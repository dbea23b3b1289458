// Stand-in for the engine's exceptions that the scripts throw or catch (besides
// MissingReferenceException): MissingComponentException, UnassignedReferenceException.
namespace UnityEngine
{
	public class MissingComponentException : System.Exception
	{
		public MissingComponentException(string message) : base(message) { }
	}

	public class UnassignedReferenceException : System.Exception
	{
		public UnassignedReferenceException(string message) : base(message) { }
	}
}
