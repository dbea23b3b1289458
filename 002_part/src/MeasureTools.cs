/*
 * Converts a label's relativeSize to pixels by multiplying each axis by its transform's local
 * scale.
 */
using UnityEngine;

public class MeasureTools
{

 public static Vector2 LabelPixelSize(UILabel lbl)
 {
 	Vector3 lscale=lbl.cachedTransform.localScale;
 	Vector2 rsize=lbl.relativeSize;
 	return new Vector2(rsize.x*lscale.x, rsize.y*lscale.y);
 }
}
