/*
 * Lists save files from the save folder and the data folder, shows them as a scrolling list of
 * rows, and either loads the picked game or writes the current game under a typed name. The nested
 * Game class reads only a few header values from each file for the list; the full Party is
 * deserialized later, when the game is actually loaded. Every static entry point goes through the
 * instance stored in i by Start, so none of them works before Start has run. Row ids are indexes
 * into games, so clicks and the action button depend on the list order that was last built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using PRIVIVAN;
using PRIVIVAN.Model;
using Ionic.Zip;

using UnityEngine;

public class SaveLoadControl : MonoBehaviour
{
	public string savePath = "/data/";
	public GameObject window;
	public GameObject gamePrefab;
	public GameObject sepPrefab;
	
	/// <summary>
	/// Holds the Game whose row was last clicked; OnActionClick loads from it.
	/// </summary>
	public SaveGameInfo selGameInfo;
	
	public CraftyDraggablePanel content;
	public CraftyScroll scrollContent;
	public UICraftyImageButton action;
	
	public UIInput saveGameName;
	void Start ()
	{
		i = this;
	}

	void Update ()
	{
	}
	
	
	/// <summary>
	/// Header data for one save file, used for the list row and the info panel.
	/// </summary>
	public class Game
	{
		public string name;
		public string path;
		public DateTime	dt;
		public List<string> membernames;
		public float igtime;
		public string location;
		
		public Game (string n, string _path, DateTime changed, Stream str)
		{
			name = n;
			path = _path;
			dt = changed;
			
			XmlDocument doc;
			doc = new XmlDocument ();
			// With no resolver, the document loads without fetching any external resources it
			// refers to.
			doc.XmlResolver = null;
			doc.Load (str);
			XmlNode root = doc.DocumentElement;
			
			// One name for each PlayerCharacter in the party, in document order; files without
			// such nodes give an empty list.
			XmlNodeList memnodes = root.SelectNodes ("partypart/PartyPart/character/PlayerCharacter/shortname");
			membernames = new List<string> (memnodes.Count);
			foreach (XmlNode nd in memnodes) {
				membernames.Add (nd.InnerText);
			}
			igtime = XmlTools.tryGetChildFloat (root, "currentTime", 0f, true);
			
			// A missing dungeon node gives the placeholder "???" rather than null.
			XmlNode locNode = root.SelectSingleNode ("partypart/PartyPart/loc/dungeon");
			if (locNode != null) {
				location = locNode.InnerText;
			} else {
				location = "???";
			}
			
		}
		
		/// <summary>
		/// Opens the file again on each call and builds a fresh Party; the stream from the
		/// constructor is already closed.
		/// </summary>
		public Party loadGame ()
		{
			using (FileStream str = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				XmlSerializer xs = new XmlSerializer (typeof(Party));
				return (Party)xs.Deserialize (str);
			}
		}

	}
	public static SaveLoadControl i;
	
	/// <summary>
	/// Rebuilt by every fillGameList call; row ids and OnClick index into it.
	/// </summary>
	private List<Game> games;
	
	void fillGameList ()
	{
		List<string> files = new List<string> ();
		// Files from both folders go into one list; a file that fails to read is logged and left
		// out, so the list never holds a partial entry.
		files.AddRange (Directory.GetFiles (GlobalSettings.SavegamePath, "*.privivan1save"));
		files.AddRange (Directory.GetFiles (GlobalSettings.DataPath, "*.privivan1save"));
		
		games = new List<Game> (files.Count);
		foreach (string path in files) {
			// The new game's start file is not a save to continue or load.
			if (path == GlobalSettings.DataPath + "start.privivan1save")
				continue;
			// The stream is closed by hand on both the success path and the failure path.
			FileStream str = null;
			try {
				str = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.Read);
				DateTime changed = File.GetLastWriteTime (path);
				Game g = new Game (Path.GetFileNameWithoutExtension (path), path, changed, str);
				games.Add (g);
				str.Close ();
			} catch (Exception e) {
				if (MCP.mInst) {
					MCP.LogError ("Failed loading file " + path + 
				              " for Loadgame list:\n" + e);
				}
				if (str != null)
					str.Close ();
			}
		}
		
		// Saves named "auto" sort first and the rest sort newest first; two "auto" saves, one from
		// each folder, also compare by date.
		games.Sort (
			(Game x, Game y) => {
				if (x.name == "auto" && y.name != "auto") return -1;
				if (y.name == "auto" && x.name != "auto") return 1;
				return y.dt.CompareTo (x.dt);
			});
	}
	
	void displayGameList ()
	{
		// GetComponentsInChildren returns the content's own transform as well, so it is skipped
		// and only the old rows and separators are destroyed.
		Transform[] ts = content.GetComponentsInChildren<Transform> ();
		foreach (Transform t in ts) {
			if (content.transform != t) {
				Destroy (t.gameObject);
			}
		}
		content.ResetPosition ();
		
		int last = games.Count - 1;
		for (int i = 0; i <= last; i++) {
			GameObject go = NGUITools.AddChild (content.gameObject, gamePrefab);
			// Rows are 53 units apart, and each separator sits 51 below its row; for i = 2 the row
			// is at -106 and its separator at -157, and the last row gets no separator.
			go.transform.localPosition = Vector3.down * (i * 53);
			
			
			if (i != last) {
				GameObject sep = NGUITools.AddChild (content.gameObject, sepPrefab);
				sep.transform.localPosition = Vector3.down * (i * 53 + 51);
			}
			
			SaveGameEntry ge = go.GetComponent<SaveGameEntry> ();
			
			Game game = games [i];
			string dtstr = string.Format ("{0} - {1}", game.dt.ToString (CraftyLocalization.cultureinfo.DateTimeFormat.ShortDatePattern), game.dt.ToString (CraftyLocalization.cultureinfo.DateTimeFormat.ShortTimePattern));
			// The id passed is the index into games, which OnClick later uses directly.
			ge.setEntry (game.name, dtstr, i);
			ge.slc = this;
		}
		
		content.ResetPosition ();
		scrollContent.ScrollTo (1f);
		scrollContent.updateScrollContent ();
		
	}
	
	/// <summary>
	/// Set when the dialog was opened from the pause menu, so that closing it returns there.
	/// </summary>
	private bool isPause;
	
	private void doShowLoad ()
	{
		if (MCP.mInst != null) {
			MCP.lockMovementScene = true;
		}
		NGUITools.SetActive (window, true);
		NGUITools.SetActive (saveGameName.gameObject, false);
		selGameInfo.hideGame ();
		isLoad = true;
		
		action.targetLabel.text = CraftyLocalization.Loca ("text_loadgame");
		// Loading stays disabled until a row is clicked.
		action.isEnabled = false;
		
		fillGameList ();
		displayGameList ();
		
	}
	
	private void doShowSave ()
	{
		if (MCP.mInst) {
			MCP.lockMovementScene = true;
		}
		NGUITools.SetActive (window, true);
		NGUITools.SetActive (saveGameName.gameObject, true);
		// The name field starts with the name of the game now running; clicking a row replaces it
		// with that save's name.
		saveGameName.text = MCP.mInst.loadGameName;
		
		selGameInfo.hideGame ();
		isLoad = false;
		
		action.targetLabel.text = CraftyLocalization.Loca ("text_savegame");
		action.isEnabled = true;
		
		fillGameList ();
		displayGameList ();
	}
	
	/// <summary>
	/// From the main menu frompause is false, so closing the dialog does not open the pause menu.
	/// </summary>
	public static void showLoad (bool frompause = true)
	{
		i.isPause = frompause;
		i.doShowLoad ();
	}
	
	public static void showSave ()
	{
		i.isPause = true;
		i.doShowSave ();
	}
	
	public void OnClick (int id)
	{
		SaveGameEntry[] ets = content.GetComponentsInChildren<SaveGameEntry> ();
		foreach (SaveGameEntry e in ets) {
			// Marks exactly the row with the clicked id as selected and deselects every other row.
			e.selectEntry (e.id == id);
			if (e.id == id) {
				selGameInfo.setGame (games [id]);
				action.isEnabled = true;
				if (!isLoad)
					saveGameName.text = games [id].name;
			}
		}
	}
	
	public void OnScroll (float delta)
	{
		scrollContent.OnScroll (delta);
	}
	
	/// <summary>
	/// Whether a save is listed, the new game's start file not counted.
	/// </summary>
	public bool hasGames ()
	{
		fillGameList ();
		return games.Count > 0;
	}
	
	/// <summary>
	/// Needs at least one listed save, because an empty list makes games[0] throw; hasGames can be
	/// checked first. After sorting, index 0 is the "auto" save or else the newest one.
	/// </summary>
	public static void continueMenuGame ()
	{
		i.fillGameList ();
		loadMenuGame (i.games [0].path);
	}
	
	public static void loadMenuGame (string path)
	{
		// The tagged object carries the path into the next scene; DontDestroyOnLoad keeps it alive
		// through the scene change.
		GameObject loadComm = GameObject.FindGameObjectWithTag ("LoadGameComm");
		if (loadComm == null) {
			Messagebox.show ("Panic: Load game Comm not found!", false);
			return;
		} else {
			LoadGameComm lgc = loadComm.GetComponent<LoadGameComm> ();
			lgc.gamepath = path;
			
			DontDestroyOnLoad (loadComm);
		}
		// Expects a MainMenuControl on the same object as this component.
		i.GetComponent<MainMenuControl> ().startGame ();
		
	}
	
	bool isLoad = true;
	public void OnActionClick ()
	{
		// A load closes with forceNoPause so the pause menu does not come back; inside a running
		// game it loads through MCP, otherwise it starts the game from the main menu.
		if (isLoad) {
			Close (true);
			if (MCP.mInst != null) {
				MCP.LoadGameStatic (selGameInfo.g.loadGame ());
				MCP.mInst.loadGameName = selGameInfo.g.name;
			} else {
				loadMenuGame (selGameInfo.g.path);
			}
		} else if (saveGameName.text.Length > 2) {
			MCP.mInst.loadGameName = saveGameName.text;
			if (!checkGameExists (saveGameName.text))
				doExecuteSave ();
			else
				Confirmbox.askNormal ("text_confirmoverwrite", delegate (bool ok) {
				if (ok)
					doExecuteSave ();
			}, true);
		}
		
	}
	
	bool checkGameExists (string gamename)
	{
		// Checks only the save folder, not the data folder, so a name that exists only in the data
		// folder is not flagged as an overwrite.
		return File.Exists (GlobalSettings.SavegamePath + "/" + gamename + ".privivan1save");
	}
	
	void doExecuteSave ()
	{
		StartCoroutine (doExecuteSaveCo ());
	}
	
	System.Collections.IEnumerator doExecuteSaveCo ()
	{
		Messagebox.show ("text_savinggame", false);
		// The three end-of-frame waits let the "saving" message get drawn before the save call
		// runs.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		
		MCP.mInst.SaveGame (string.Empty);
		// Reopening the save view rebuilds the list, so the new save shows up with its date.
		doShowSave ();
		Messagebox.show ("text_gamesaved", false);
		
	}
	
	
	private void Close (bool forceNoPause = false)
	{
		MCP.lockMovementScene = false;
		NGUITools.SetActive (window, false);
		// Reopens the pause menu only when the dialog came from it and the caller did not force it
		// off.
		if (isPause && !forceNoPause)
			PauseMenu.show ();
	}
	
	public void CloseDialog ()
	{
		Close ();
	}
	
	
}
