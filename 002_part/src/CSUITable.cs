/*
 * Lays out a table's children in a grid. Children are collected (inactive ones skipped when
 * hideInactive is set), optionally sorted by name or x position, and optionally given one shared
 * z. Each is then placed by measuring every child's scaled bounds and the combined bounds of its
 * row and column. If Reposition runs before the table has started, it only sets repositionNow.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/CS/Table")]
[ExecuteInEditMode]
public class CSUITable : MyUITable
{
	/// <summary>
	/// When set, every collected child gets localPosition.z = fixedZ before layout.
	/// </summary>
	public bool fixZCoordinate=true;
	
	public enum Sorttype
	{
		byName,
		byXposition
	}
	
	
	public Sorttype sorttype;

	public float fixedZ;
	
	public float[] columnPadRight;

	
	/// <summary>
	/// Never returns 0, so two children with equal x compare as 1 in either order and their final
	/// order is not fixed.
	/// </summary>
	public static int SortByXPos (Transform a, Transform b) { return (a.localPosition.x < b.localPosition.x) ? -1 : 1; }



	public override void Reposition ()
	{
		if (mStarted)
		{
			Transform myTrans = transform;

			// Collect all children
			List<Transform> list = new List<Transform>();
			
			for (int i = 0; i < myTrans.childCount; ++i)
			{
				Transform t = myTrans.GetChild(i);

				if (t)
				{
					if (!hideInactive || t.gameObject.activeSelf)
					{
						list.Add(t);
					}
				}
			}

			// Sort list by name or X position
			if (sorted)
			{
				if (sorttype==Sorttype.byName) list.Sort(MyUITable.SortByName);
				else list.Sort(SortByXPos);
			}
			
			if( fixZCoordinate )
			for( int e=0; e<list.Count; e++ )
			{
			  Vector3 pos=list[e].localPosition;
			  pos.z=fixedZ;
			  list[e].localPosition=pos;
			}
			
			if (list.Count > 0)
			{
				RepositionVariableSize(list);
			}

			// With no draggable panel the table is kept inside the panel's bounds; with one, its
			// scrollbars are updated instead.
			if (mPanel != null && mDrag == null)
				mPanel.ConstrainTargetToBounds(myTrans, true);
			
			if (mDrag != null) mDrag.UpdateScrollbars(true);
		}
		else repositionNow = true;
	}


	/// <summary>
	/// Two passes: the first stores each child's bounds and grows its column and row bounds, and
	/// the second places children using those totals.
	/// </summary>
	protected override void RepositionVariableSize (List<Transform> children)
	{
		float xMax = 0;
		float yMax = 0;

		// One spare row is always allocated: 6 children in 3 columns give 3 rows. With columns at
		// 0, all children share one row.
		int rows = columns > 0 ? children.Count / columns + 1 : 1;
		int cols = columns > 0 ? columns : children.Count;

		Bounds[,] bounds = new Bounds[rows, cols];
		Bounds[] columnBounds = new Bounds[cols];
		Bounds[] rowBounds = new Bounds[rows];

		int x = 0, y = 0;

		for (int i = 0, imax = children.Count; i < imax; ++i)
		{
			Transform t = children[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			
			// Ensure that bounds take the scale into account
			Vector3 scale = t.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			
			// Store the bounds
			bounds[y, x] = b;

			// Calculates the maximum bounds size for both row and the column
			columnBounds[x].Encapsulate(b);
			rowBounds[y].Encapsulate(b);

			// Advance the column
			if (++x >= columns && columns > 0)
			{
				// Carriage return
				x = 0;
				++y;
			}
		}

		// Next we need to figure out the pivot offset based on the summed up bounds
		x = 0;
		y = 0;

		for (int i = 0, imax = children.Count; i < imax; ++i)
		{
			Transform t = children[i];
			Bounds b = bounds[y, x];
			Bounds column = columnBounds[x];
			Bounds row = rowBounds[y];

			float padRight = padding.x;
			Vector3 pos = t.localPosition;
			// A columnPadRight entry replaces padding.x as the extra gap after column x; columns
			// past the array keep padding.x.
			if (columnPadRight.Length > x) padRight = columnPadRight[x];
			pos.x = xMax + b.extents.x - b.center.x;
			pos.x += b.min.x - column.min.x + padding.x;
			
			if (direction == Direction.Down)
			{
				pos.y = -yMax - b.extents.y - b.center.y;
				pos.y += (b.max.y - b.min.y - row.max.y + row.min.y )* 0.5f -padding.y;
			}

			else
			{
				pos.y = yMax + b.extents.y - b.center.y;
				pos.y -= (b.max.y - b.min.y - row.max.y + row.min.y )* 0.5f -padding.y;
			}
			
			// Example: a 100-wide column with padding.x 4 and padRight 10 moves the next column's
			// start by 114.
			xMax += column.max.x - column.min.x + padding.x + padRight;
			
			t.localPosition = pos;

			// Advance the column
			if (++x >= columns && columns > 0)
			{
				// Carriage return
				x = 0;
				++y;

				xMax = 0;
				// Row spacing adds padding.y above and below each row.
				yMax += row.size.y + padding.y*2f; // finally spacing too!
			}
		}
	}
	
	
}
