// Stand-in for the KGF framework's map system (KGFMapSystem): the minimap's size and margins (as
// shares of the screen) and the fog of war over the map, revealed around the points the party
// passes or all at once. Nothing is drawn; it keeps that state.
using System;
using System.Collections.Generic;
using UnityEngine;

public class KGFMapSystem : MonoBehaviour
{
	[Serializable]
	public class KGFAppearanceMiniMap
	{
		// the minimap's size as a share of the screen height
		public float itsSize = 0.2f;
		// its distance from the screen's right and bottom edges, as shares of the screen
		public float itsMarginHorizontal;
		public float itsMarginVertical;
	}

	[Serializable]
	public class KGFDataMinimap
	{
		public KGFAppearanceMiniMap itsAppearanceMiniMap = new KGFAppearanceMiniMap();
	}

	public KGFDataMinimap itsDataModuleMinimap = new KGFDataMinimap();
	// the points around which the fog of war is lifted, and whether it is lifted everywhere
	public List<Vector3> itsRevealedPoints = new List<Vector3>();
	public bool itsFogOfWarRevealed;

	public void SetMinimapSize(float size)
	{
		itsDataModuleMinimap.itsAppearanceMiniMap.itsSize = size;
	}

	public void RevealFogOfWar()
	{
		itsFogOfWarRevealed = true;
	}

	public void RevealFogOfWarAtPoint(Vector3 point)
	{
		itsRevealedPoints.Add(point);
	}
}
