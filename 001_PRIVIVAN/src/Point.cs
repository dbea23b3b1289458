/*
 * Mutable integer coordinate pair with value equality, so it can serve as a dictionary key. Its
 * hash is X*10000+Y, so (2,3) hashes to 20003. The parameterless constructor gives (-1,-1).
 */
using UnityEngine;

[System.Serializable]
public class Point
{
	public Point()
	{
		X = -1;
		Y = -1;
	}

	public Point( int x, int y )
	{
		X = x;
		Y = y;
	}

	public int X;
	public int Y;

	public override string ToString( )
	{
		return string.Format( "({0}/{1})", X, Y );
	}

    public override int GetHashCode()
    {
        return X * 10000 + Y;
    }

    public override bool Equals ( object obj )
    {
        return this.Equals( obj as Point );
    }

    public bool Equals ( Point obj )
    {
        if (obj == null)
        {
            return false;
        }
        return obj.X == this.X && obj.Y == this.Y;
    }
}
