/*
 * Save state for locations. Every location starts with an empty special-state map keyed by string,
 * empty fog-of-war data and a zero fog size. DungeonState adds empty string-keyed maps for item
 * sets, door and chest lock states, and trigger states.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	#region Classes for Locationdata

	public abstract class LocationDataState
	{
	    public SerializableStringDictionary<string> specialstate;
		/// <summary>
		/// Starts empty rather than null, so a new state can be saved before any fog is recorded.
		/// </summary>
		public string fowData;
		public Point fowSize;

		public LocationDataState()
		{
			specialstate = new SerializableStringDictionary<string>();
			fowData = "";
			fowSize = new Point(0, 0);
		}
	}

	[Serializable]
	public class DungeonState : LocationDataState
	{
	    public SerializableStringDictionary<ItemSet> itemset;
	    public SerializableStringDictionary<LockableState> door;
	    public SerializableStringDictionary<LockableState> chest;
	    public SerializableStringDictionary<TriggerState> trigger;
		
		public DungeonState()
		{
			trigger = new SerializableStringDictionary<TriggerState>();
			itemset =  new SerializableStringDictionary<ItemSet>();
			door = new SerializableStringDictionary<LockableState>();
			chest = new SerializableStringDictionary<LockableState>();
		}
	}

	#endregion Classes for Locationdata



   
}
