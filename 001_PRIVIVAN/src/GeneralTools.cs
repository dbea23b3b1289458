/*
 * Helpers on Unity's global random generator, plus an int parse that returns defval whenever
 * conversion throws, such as on "abc" or an overflowing number.
 */
using System.Collections.Generic;
using System;

public static class GeneralTools
{
	public static void Shuffle<T>(this IList<T> list)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			// The int overload of Range excludes its max, so n+1 lets k equal n and an element may
			// stay in place.
			int k = UnityEngine.Random.Range(0, n+1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	public static int getSeededRandom(int min, int max, int seed)
	{
		int currentseed = UnityEngine.Random.seed;
		UnityEngine.Random.seed = seed;
		int result = UnityEngine.Random.Range(min, max);

		UnityEngine.Random.seed = currentseed;

		return result;
	}

	// static methods to convert strings into ints or floats with default value protection
	public static int ConvertDefault(string val, int defval=0)
	{
		int retval = defval;
		try{
			retval = System.Convert.ToInt32(val);
		} catch (Exception){
			//nop
		}

		return retval;
	}
}
