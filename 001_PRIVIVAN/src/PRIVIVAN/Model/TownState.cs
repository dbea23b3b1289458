using System;

namespace PRIVIVAN.Model
{
	// The collection of states for an entire town
	[Serializable]
	public class TownState : LocationDataState
	{
		/// <summary>
		/// Starts with an empty building map so lookups work right after construction or
		/// deserialisation.
		/// </summary>
		public TownState()
		{
			bldstate = new SerializableStringDictionary<BuildingState>();
		}
		
		public SerializableStringDictionary<BuildingState> bldstate;

	}
}
