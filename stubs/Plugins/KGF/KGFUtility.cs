// Replacement for the KGF framework's utility class: the helpers the scripts call.
using System.Collections.Generic;
using UnityEngine;

public static class KGFUtility
{
	public static string JoinToString<T>(this IEnumerable<T> items, string separator)
	{
		return string.Join(separator, items);
	}

	public static bool ContainsItem<T>(this IEnumerable<T> items, T item)
	{
		foreach (T i in items)
			if (EqualityComparer<T>.Default.Equals(i, item))
				return true;
		return false;
	}

	// switches every object beneath go (not go itself) on or off
	public static void SetChildrenActiveRecursively(GameObject go, bool active)
	{
		foreach (Transform child in go.transform) {
			child.gameObject.SetActive(active);
			SetChildrenActiveRecursively(child.gameObject, active);
		}
	}
}
