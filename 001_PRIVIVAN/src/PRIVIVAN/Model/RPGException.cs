using System;

namespace PRIVIVAN.Model {
	/// <summary>
	/// A rule of the game forbids what was asked; the message is often a localisation key.
	/// </summary>
	public class RPGException : Exception {
		public RPGException(string message) : base(message) { }
	}
}
