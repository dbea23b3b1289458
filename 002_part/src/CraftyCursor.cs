/*
 * Loads three cursor textures at start and switches the hardware cursor among them through a
 * static call; a type whose texture failed to load is ignored.
 */
using UnityEngine;

public class CraftyCursor : MonoBehaviour {
	
	public enum CursorType{
		def=1,
		over=2,
		na=3
	};
	
	public string cursorDef="cursor/cursor_std";
	public string cursorOver="cursor/cursor_over";
	public string cursorNA="cursor/cursor_na";
	
	private static CraftyCursor mInst;
	public Vector2 hotspot = Vector2.zero;

	private static bool defok;
	private static bool ovrok;
	private static bool naok;

	private static Texture2D curdef;
	private static Texture2D curovr;
	private static Texture2D curna;
	
	/// <summary>
	/// Returns false and a null texture when the resource is missing.
	/// </summary>
	private bool InitCursor(string name, out Texture2D c){
		Texture2D tex=Resources.Load(name) as Texture2D;
		if(tex!=null){
			c=tex;
			return true;
		}else{
			c=null;
			return false;
		}
	}
	
	void Start () {
		defok=InitCursor(cursorDef, out curdef);
		ovrok=InitCursor(cursorOver, out curovr);
		naok=InitCursor(cursorNA, out curna);

		mInst=this;
		if(defok){
			setCursor(CursorType.def);
		}
	}
	
	/// <summary>
	/// Uses the instance hotspot, so Start must have run first; at most one of the three checks can
	/// match.
	/// </summary>
	public static void setCursor(CursorType which){
		if(which==CursorType.def && defok){
			Cursor.SetCursor(curdef, mInst.hotspot, CursorMode.Auto);
		}
		if(which==CursorType.over && ovrok){
			Cursor.SetCursor(curovr, mInst.hotspot, CursorMode.Auto);
		}
		if(which==CursorType.na && naok){
			Cursor.SetCursor(curna, mInst.hotspot, CursorMode.Auto);
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
