/*
 * Shows a window that lists saved character files from two folders, leaving out anyone whose
 * longname matches a current party member. Each remaining file becomes a prefab entry under the
 * table. Clicking an entry deserializes the XML file, adds that character to the party and
 * rebuilds the list. Start must run first, because the static show and refresh go through mInst.
 */
using UnityEngine;

using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class CharLoadScreen : WindowControl
{

   public UICraftyImageButton button;
   public MyUITable tbl;
   public CraftyDraggablePanel scroller;
   public CraftyScroll scrollbarControl;
   public GameObject charPrefab;
   
   
    /// <summary>
    /// Parsed character files, sorted by longname; filled only when refreshCharacterContent is
    /// called with loadfiles true.
    /// </summary>
    private List<LoadPlayerChar> contentlist=new List<LoadPlayerChar>();
    public static CharLoadScreen mInst;



  /// <summary>
  /// Screen height used at the last layout; Update compares against it to catch resizes.
  /// </summary>
  private int sizedHeight=0;


   void  Start()
    {
    mInst=this;
   NGUITools.SetActive(window.gameObject, false);
	}
   
   
   /// <summary>
   /// Also finds inactive entries, so hidden ones are removed too.
   /// </summary>
   private void clearContent()
   {
	oneLoadableChar[] old=tbl.GetComponentsInChildren<oneLoadableChar>(true);
	for( int i=0; i<old.Length; i++)
	{
	Object.Destroy(old[i].gameObject);
	}
   }
   
   /// <summary>
   /// Files from DataPath and CharacterPath are merged into one list, so the same character in both
   /// folders appears twice.
   /// </summary>
   private void refreshFileContent()
   {
    contentlist.Clear();
    string[] localfiles=Directory.GetFiles(PRIVIVAN.Model.GlobalSettings.DataPath,"*.privivan1char");
	fillCharList(localfiles);
	localfiles=Directory.GetFiles(PRIVIVAN.Model.GlobalSettings.CharacterPath,"*.privivan1char");
	fillCharList(localfiles);
	
	contentlist.Sort( (x,y) => x.longname.CompareTo(y.longname) );
   }
   
   private static System.Comparison<LoadPlayerChar> gf= (x,y) => x.longname.CompareTo(y.longname);
   
   
   private void fillCharList(string[] filelist)
   {
   
    foreach( string fn in filelist )
    {
    
    LoadPlayerChar lpc=new LoadPlayerChar(fn);
    contentlist.Add(lpc);
    
    
    }
   }
   
   
   
   /// <summary>
   /// The party check compares longname only, so another file with the same longname is hidden as
   /// well.
   /// </summary>
   private void fillVisibleContent()
   {

	foreach( LoadPlayerChar l in contentlist )
	{
	bool exists=false;
	foreach(PRIVIVAN.Model.PlayerCharacter f in MCP.cp.ap.character)
	{
	if( f.longname==l.longname ) { 
	Debug.Log("Filtered "+l.longname+", already in Party");
	exists=true;
	break;
	}
	}
	
	if (exists) continue;
	
    GameObject n=NGUITools.AddChild(tbl.gameObject,charPrefab);
    oneLoadableChar olc=n.GetComponent<oneLoadableChar>();
    olc.control=this;
    olc.scrolla=scrollbarControl;
    olc.pchar=l;
    
	}

   }

   /// <summary>
   /// Without loadfiles, the cached contentlist is redrawn against the current party, as after a
   /// character is added.
   /// </summary>
   public void refreshCharacterContent(bool loadfiles=false)   
   {
	clearContent();
	if(loadfiles) refreshFileContent();
	fillVisibleContent();
    scroller.ResetPosition();
    StartCoroutine(scrollToTop());
   }


   /// <summary>
   /// The screen button stays disabled while the window is open; nothing shown here turns it back
   /// on.
   /// </summary>
   void showLoadScreen()
   {
    showWindow();
    adaptPosition();
	button.isEnabled = false; 
	refreshCharacterContent(true);
   }





    void Update()
    {
     if(visible) {  if( sizedHeight!=Screen.height) adaptPosition(); }
    }

    void adaptPosition()
	{
		UIAnchor anch=window.GetComponent<UIAnchor>();
		// Screens under 1041 pixels tall shift the window down by 78 units; taller ones center it
		// with no offset.
		if( Screen.height<1041) 
		{
		anch.absoluteOffset=new Vector2(0,78);
		anch.side=UIAnchor.Side.Center;
		}
		else
		{
		anch.absoluteOffset=Vector2.zero;
		anch.side=UIAnchor.Side.Center;
		}
		sizedHeight=Screen.height;
	  Debug.Log("Using Sized Height "+sizedHeight);
	}


	public override void closeWindow()
	{
		hideWindow();
		DDCharacters.setPartyEditMode(false);

		clearContent();

	}

	public void closeLoadScreen()
	{
	closeWindow();
	}

	

	/// <summary>
	/// With XmlResolver null, external DTDs and entities referenced by the file are not fetched.
	/// Because contentlist is not reloaded, the new party member is simply filtered out of the
	/// list.
	/// </summary>
	public void CharClicked( string filename ) 
	{
	using( FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read) )
	{
		XmlSerializer xs = new XmlSerializer(typeof(PRIVIVAN.Model.PlayerCharacter)); 
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.XmlResolver = null;
		XmlReader reader = XmlReader.Create(fs, settings);
	PRIVIVAN.Model.PlayerCharacter loadcharacter = (PRIVIVAN.Model.PlayerCharacter)xs.Deserialize(reader); 
    loadcharacter.doLoad();
		fs.Close(); 
    DDCharacters.AddCharacter(loadcharacter);
    refreshCharacterContent();
	}
		
	}
	
	
	public static void show()
	{
	mInst.showLoadScreen();
	}

	public static void refresh()
	{
	if(mInst.visible) mInst.refreshCharacterContent();
	}

	/// <summary>
	/// Waits two end-of-frame points so the new entries exist before the table is laid out and
	/// scrolled to the top.
	/// </summary>
	private System.Collections.IEnumerator scrollToTop()
	{
	yield return new UnityEngine.WaitForEndOfFrame();
	yield return new UnityEngine.WaitForEndOfFrame();
	tbl.Reposition();
    scrollbarControl.ScrollTo(1);
    scroller.GetComponent<UIPanel>().Refresh();
	scrollbarControl.updateScrollContent();
	}

}
