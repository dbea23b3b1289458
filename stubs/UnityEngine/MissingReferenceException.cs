// Stand-in for the engine's MissingReferenceException: thrown when something refers to an object
// that does not exist.
namespace UnityEngine
{
	public class MissingReferenceException : System.Exception
	{
		public MissingReferenceException() { }
		public MissingReferenceException(string message) : base(message) { }
	}
}
