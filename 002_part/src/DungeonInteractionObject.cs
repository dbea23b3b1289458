using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// An object of a dungeon floor the party can work on: the base of doors, chests and the scripted
/// objects (Nameless). DungeonView finds it by its object name and keeps its lock state; the
/// dungeon script reads and sets its state string (getDungeonObjectState/setDungeonObjectState).
/// The state string lives on the object only: a script that needs it after loading keeps it in a
/// special state and sets it again in InitDungeon.
/// </summary>
public class DungeonInteractionObject : MonoBehaviour {
	public LockableState lockstate;
	/// <summary>
	/// "floor_id", the key of the object in the dungeon state; DungeonView sets it on loading.
	/// </summary>
	public string internalname;

	private string state = string.Empty;

	public string getState() {
		return state;
	}

	/// <summary>
	/// Records the new state; subclasses show it (call this first).
	/// </summary>
	public virtual void setState(string newstate) {
		state = newstate;
	}
}
