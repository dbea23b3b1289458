/*
 * Fog-of-war and special-state save data for map locations; it adds nothing to the shared base.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	[Serializable]
	public class MapState : LocationDataState
	{
		public MapState() {}
	}



}
