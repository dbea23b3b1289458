using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// A door of a dungeon floor, found by doorid on its floor. DungeonView applies the loaded state
/// with forceDoorState and hands every door the dungeon's door-state dictionary (dds), so
/// setDoorState writes each change straight into the saved state under internalname. Subclasses
/// show the state (DungeonDoor, SecretDoor, IllusionWall, RemovableWall); the base only records it.
/// </summary>
public class Door : DungeonInteractionObject {
	public int doorid;
	/// <summary>
	/// Scene default for a door the dungeon definition does not list: open, else locked.
	/// </summary>
	public bool open;
	public SerializableStringDictionary<LockableState> dds;

	/// <summary>
	/// Applies a loaded state at once, without animation; the saved state is not touched.
	/// </summary>
	public virtual void forceDoorState(LockableState which) {
		lockstate = which;
	}

	/// <summary>
	/// Changes the state as the party or the script does it, and saves it. wasmagical tells that a
	/// spell (Foramen) opened it.
	/// </summary>
	public virtual void setDoorState(LockableState which, bool wasmagical = false) {
		lockstate = which;
		dds[internalname] = which;
	}
}
