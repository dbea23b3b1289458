// Stand-in for the NGUI UI toolkit's drag-and-drop root (DragDropRoot, of its examples): the object
// that dragged items are moved under while they are dragged.
using UnityEngine;

public class DragDropRoot : MonoBehaviour
{
	public static Transform root;

	void Awake()
	{
		root = transform;
	}
}
