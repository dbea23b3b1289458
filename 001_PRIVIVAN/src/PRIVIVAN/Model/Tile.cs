/*
 * A grid cell used for movement and line-of-sight checks. FindNeighbours must run first with the
 * whole board, storing up to eight adjacent tiles. Neighbours then keeps only the ones a step can
 * reach, and PathFinder uses those as graph edges. Obstacles and characters block movement, while
 * sight blockers and characters block sight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;

namespace PRIVIVAN.Model
{
public class Tile : IHasNeighbours
{
	public Point LocationStraight;

	public int X
	{
		get{
			return LocationStraight.X;
		}
	}

	public int Y
	{
		get{
			return LocationStraight.Y;
		}
	}

	/// <summary>
	/// These flags are set from outside. The constructor only sets hasObstacle.
	/// </summary>
	public bool hasObstacle, hasSightblock, hasCharacter;

	public bool Passable
	{
		get{
			return	!hasObstacle &&
					!hasCharacter;
		}
	}

    public bool Seethrough
    {
        get
        {
            return  !hasSightblock &&
                    !hasCharacter;
        }
    }

    public System.Collections.IEnumerable AllNeighbours {get;set;}

    /// <summary>
    /// Passable adjacent tiles, built anew on each read. Orthogonal steps are always allowed. A
    /// diagonal step is refused only when both tiles it cuts past are impassable. From (0,0) to
    /// (1,1), the tiles checked are (1,0) and (0,1), and if either is missing from the board the
    /// step is allowed.
    /// </summary>
    public System.Collections.IEnumerable Neighbours
    {
        get
        {
            var neighbours = new List<Tile>();
            // The cast needs AllNeighbours to hold a List<Tile>, which is what FindNeighbours
            // stores.
            foreach (Tile t in AllNeighbours as List<Tile>)
            {
                if (!t.Passable)
                    continue;
                var manhattan = Mathf.Abs(t.LocationStraight.X - LocationStraight.X) +
                                Mathf.Abs(t.LocationStraight.Y - LocationStraight.Y);
                if (manhattan == 1)
                {
                    neighbours.Add(t);
                }
                else
                {
                    Tile n1 = null, n2 = null;
                    foreach (Tile dia in AllNeighbours as List<Tile>)
                    {
                        if (dia.LocationStraight.X == t.LocationStraight.X &&
                            dia.LocationStraight.Y == LocationStraight.Y)
                        {
                            n1 = dia;
                            break;
                        }
                    }
                    foreach (Tile dia in AllNeighbours as List<Tile>)
                    {
                        if (dia.LocationStraight.Y == t.LocationStraight.Y &&
                            dia.LocationStraight.X == LocationStraight.X)
                        {
                            n2 = dia;
                            break;
                        }
                    }

                    if (n1 == null || n2 == null)
                    {
                        neighbours.Add(t); continue;
                    }
                    if (n1.Passable || n2.Passable)
                    {
                        neighbours.Add(t); continue;
                    }
                }
            }
            return neighbours;
        }
    }

	public Tile(int _x, int _y, bool free)
	{
		LocationStraight = new Point(_x,_y);
		hasObstacle = !free;
	}

	/// <summary>
	/// Offsets to the eight surrounding cells, in clockwise order from (0,1). A new list is built
	/// on each read.
	/// </summary>
	public static List<Point> NeighbourShift
	{
		get{
			return 
				new List<Point>()
				{
					new Point( 0, 1),
					new Point( 1, 1),
					new Point( 1, 0),
					new Point( 1, -1),
					new Point( 0, -1),
					new Point( -1, -1),
					new Point( -1, 0),
					new Point( -1, 1)
				};
		
		}
	}

	public override string ToString( )
	{
		return string.Format( "Tile({0}, {1})", X, Y );
	}

    /// <summary>
    /// Board is keyed by Point and relies on Point's value equality. Cells off the board are left
    /// out, so edge tiles get fewer neighbours.
    /// </summary>
    public void FindNeighbours( Dictionary<Point,Tile> Board )
    {
        List<Tile> neighbours = new List<Tile>();
        foreach ( Point shift in NeighbourShift )
        {
            Point target = new Point(X + shift.X, Y + shift.Y);
            if ( Board.ContainsKey( target ) )
            {
                neighbours.Add( Board[ target ] );
            }
        }
        AllNeighbours = neighbours;
    }
}

}
