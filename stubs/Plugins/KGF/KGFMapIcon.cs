// Stand-in for the KGF framework's map icon (KGFMapIcon): what an object shows on the map: its
// category, colour, tooltip, whether an arrow points to it at the minimap's edge and whether the
// icon turns with the object. Nothing is drawn; it keeps that state.
using System;
using UnityEngine;

public class KGFMapIcon : MonoBehaviour
{
	[Serializable]
	public class KGFDataMapIcon
	{
		public string itsCategory = "";
		public Color itsColor = Color.white;
		public string itsToolTipText = "";
		public bool itsShowArrow;
		public bool itsRotate = true;
	}

	public KGFDataMapIcon itsDataMapIcon = new KGFDataMapIcon();

	public void SetCategory(string category)
	{
		itsDataMapIcon.itsCategory = category;
	}

	public Color GetColor()
	{
		return itsDataMapIcon.itsColor;
	}

	public void SetColor(Color color)
	{
		itsDataMapIcon.itsColor = color;
	}

	public void SetToolTipText(string text)
	{
		itsDataMapIcon.itsToolTipText = text;
	}

	public void SetArrowUsage(bool use)
	{
		itsDataMapIcon.itsShowArrow = use;
	}
}
