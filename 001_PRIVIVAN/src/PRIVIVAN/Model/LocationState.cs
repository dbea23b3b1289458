/*
 * A position inside a location: dungeon name, dungeon level, 3D coordinates and rotation. A new
 * instance points at "-none-" at the origin with rotation 0. doSave and doLoad have empty bodies.
 * ToString rounds each coordinate and the rotation, for example "Loc map: 3/0/5 rot 90".
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	public class LocationState :ISaveLoad 
	{
	    public int dlevel 
		{
			get;
			set;
		}
		private Vector3 _coords;
		private String _dungeon;
        private float _rotation;

		public Vector3 coords{ get { return _coords; } set { _coords = value; } }
		public String dungeon { get { return _dungeon; } set { _dungeon = value; } }
        public float rotation { get { return _rotation; } set { _rotation = value; } }
		
		
		public LocationState()
		{
            _coords = new Vector3();
			_rotation = 0f;
			_dungeon = "-none-";
		}
		
		public void doSave()
		{
		}
		
		public void doLoad()
		{
		}


	    public override string ToString()
		{
			return String.Format("Loc {0}: {1}/{2}/{3} rot {4}", _dungeon,Mathf.Round(_coords.x),Mathf.Round(_coords.y),Mathf.Round(_coords.z),Mathf.Round(_rotation));
		}
	}

}
