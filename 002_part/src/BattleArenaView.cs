/*
 * Drives the visual side of a tile-based battle: it spawns character models, hands the arena's
 * tiles to a BattleState, steers an orthographic fight camera (rotate, zoom, pan) and a separate
 * action camera with slowed time, and draws movement and line-of-sight paths as decals projected
 * onto the terrain. Start builds the decal objects; in debug mode it also creates its own
 * BattleController and calls initializeBattle and then initBoard itself. Input callbacks such as
 * OnRotate, OnScroll and OnDrag only record state, and Update turns that state into camera motion
 * each frame. The shared dragging flag makes tile clicks and hovers be ignored while a drag is
 * running. DrawPath and DrawLOS each call undrawPath first, so a new drawing replaces the previous
 * one under pathparent.
 */
using UnityEngine;
using System.Collections;
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Collections.Generic;
using Edelweiss.DecalSystem;
public class BattleArenaView : MonoBehaviour {

	public GameObject charparent;
	public GameObject tileparent;
	public GameObject pathmarker;
	public LineRenderer lineren;
	public Transform pathholder;
	private Transform pathparent;

	public BattleController bc;
	public GUITexture bg;
	private Camera actioncam;
	private Vector3 camtgt;
	/// <summary>
	/// Target orthographic size for zooming; Update keeps it between 2 and 9.
	/// </summary>
	private float orthotgt = 5f;
	/// <summary>
	/// Time.timeScale that Update eases toward while the action camera is active.
	/// </summary>
	public float actioncamTimefactor = 0.3f;
	private float timestarted;
	private float dist;
	/// <summary>
	/// Point on the arena plane that the fight camera rotates around; set in initializeBattle and
	/// shifted by OnDrag.
	/// </summary>
	private Vector3 lookingat;
	/// <summary>
	/// Rotation speed in degrees per frame, ramped by Update from rotinc toward rottgt after
	/// incstart, or toward 0 after decstart.
	/// </summary>
	private float rotspeed;
	private float incstart,decstart;
	private float rotinc,rottgt;
	private bool pressedrotplus,pressedrotminus;
	/// <summary>
	/// Pending scroll amount, consumed and reset by the next Update.
	/// </summary>
	private float msw = 0f;
	private bool dragging;
	public string intname;
	public WallBehaviour[] wb;
	public bool isDebug = false;
	/// <summary>
	/// Board points copied into the BattleState by initBoard; startZoneSize is stored there as the
	/// start radius.
	/// </summary>
	public Point[] escapeField;
	public Point[] startZoneCenter;
	public int startZoneSize = 4;
	public bool showZones = false;

	        private DS_Decals decalsobj;
        private DecalsMesh decalsm;
        private DecalsMeshCutter decalsmc;
        public Terrain terr;

        public Matrix4x4 m_TerrainToDecalsMatrix;



	void Start() {
		bg.gameObject.SetActive(true);
		lineren.gameObject.SetActive(false);
		decalsobj = pathholder.GetComponent<DS_Decals>();
		if(decalsobj!=null) {
		    decalsm = new DecalsMesh(decalsobj);
		    decalsmc = new DecalsMeshCutter();
		}
		terr = gameObject.GetComponentInChildren<Terrain>();
		if(decalsm==null||decalsobj==null||terr==null) {
		    Debug.LogError("Arena Error: Decals Object/Mesh/Terrain Missing ("+decalsobj+"/"+decalsm+"/"+terr+")");
		} 
		
		// DrawPath and DrawLOS recompute this matrix before they use it.
		m_TerrainToDecalsMatrix = Matrix4x4.TRS(terr.transform.position,Quaternion.identity,Vector3.one) * decalsobj.transform.worldToLocalMatrix;
		if(isDebug) {
			bc = gameObject.AddComponent<BattleController>();
			bc.fightcam = GameObject.FindWithTag("MainCamera");
			Debug.Log("Fightcam is "+bc.fightcam);
			initializeBattle(null,bc);
			initBoard(null);
		}
	}

	public void initializeBattle(BattleState bs, BattleController bc) {
		// In debug mode there is no BattleState, so no characters are spawned.
		if(!isDebug) {
			 initVisualCharacters(bs, bc);
		}
		// Inactive cameras are included; the first one tagged ActionCam is used, and Update skips
		// its work while none is found.
		Camera[] cams = GetComponentsInChildren<Camera>(true);
		foreach(Camera c in cams) {
			if(c.tag=="ActionCam") {
				actioncam = c;
				break;
			}
		}
		wb = GetComponentsInChildren<WallBehaviour>();
		// Needs wb filled just above, because it forwards the camera yaw to every wall.
		updateCamAngle();
		
		// Plane through the arena origin with an upward normal; since the camera only turns about
		// y, the same plane stays a valid pivot surface.
		Plane battleplane = new Plane(Vector3.up,transform.position); //Bcs we rotate about y only
		Ray camray = bc.fightcam.camera.ViewportPointToRay(new Vector3(0.5f,0.5f,0));
		dist = 0f;
		if(!battleplane.Raycast(camray,out dist)) {
			Debug.LogWarning("No intersection with Battle plane found (highly unlikely)!");
		}
		// The point where the screen-centre ray meets the plane becomes the rotation pivot.
		lookingat = camray.origin + (camray.direction.normalized * dist);
		RenderSettings.ambientLight = new Color(0.4f,0.4f,0.4f);
	}

		
	public void activateFollowCam(Transform target)
	{
		actioncam.gameObject.SetActive(true);
		actioncam.transform.position = bc.fightcam.transform.position;
		actioncam.transform.rotation = bc.fightcam.transform.rotation;
		bc.fightcam.SetActive(false);
		SmoothFollowCS sf = actioncam.GetComponent<SmoothFollowCS>();
		sf.enabled = true;
		sf.target = target;
		// Start time for the time-scale easing done in Update.
		timestarted = Time.realtimeSinceStartup;
	}

	public void activateActionCam(Vector3 target,Vector3 pos) {
		actioncam.gameObject.SetActive(true);
		SmoothFollowCS sf = actioncam.GetComponent<SmoothFollowCS>();
		sf.enabled = false;
		actioncam.transform.position = bc.fightcam.transform.position;
		actioncam.transform.rotation = bc.fightcam.transform.rotation;
		bc.fightcam.SetActive(false);
		
 		camtgt = transform.TransformPoint(target);
		timestarted = Time.realtimeSinceStartup;
		StartCoroutine(ControlActionCam(pos,camtgt));
	}

	/// <summary>
	/// Tweens the camera to pos for 0.5 s, waiting on real time because Time.timeScale is being
	/// lowered meanwhile, then orbits camtgt until the camera object is deactivated.
	/// </summary>
	IEnumerator ControlActionCam(Vector3 pos, Vector3 camtgt) {
		TweenPosition.Begin(actioncam.gameObject,0.5f,pos);
		
		float dtout = Time.realtimeSinceStartup + 0.5f;
		
		while(Time.realtimeSinceStartup < dtout)
			yield return new WaitForEndOfFrame();
		
		while(actioncam.gameObject.activeSelf) {
      		// Time.deltaTime is scaled, so at a time scale of 0.3 the orbit runs at 24 degrees per
      		// real second.
      		actioncam.transform.RotateAround(camtgt, Vector3.up, 80 * Time.deltaTime);
			yield return new WaitForEndOfFrame();
		}
	}

	void updateCamAngle() {
		float y = bc.fightcam.transform.localRotation.eulerAngles.y;
		foreach(WallBehaviour wbe in wb) {
			wbe.updateUsedWallElement(y);
		}
	}
		
		public void deactivateActionCam()
		{
			actioncam.gameObject.SetActive(false);
			bc.fightcam.SetActive(true);
			// Undoes the slowdown that Update applies while the action camera is active.
			Time.timeScale = 1f;
		}
		
		public void initBoard(BattleState bs) {
			MiniTileView[] tiles = tileparent.GetComponentsInChildren<MiniTileView>();
			Tile[] tdata = new Tile[tiles.Length];
			for(int i=0; i<tiles.Length; i++) {
				tdata[i] = tiles[i].tile;
				tiles[i].bav = this;
				tiles[i].showRays = isDebug;
				tiles[i].checkObstacle();
			}
			// initializeBoard has to run before FindNeighbours, which reads bs.board.
			if(!isDebug) { //Otherwise bs==null and that's ok
				bs.initializeBoard(tdata);
					foreach(Tile t in tdata) {
					t.FindNeighbours(bs.board);
				}
			}
			if(bs!=null) {
				bs.startposRadius = startZoneSize;
				bs.startposition = new List<Point>();
				bs.startposition.AddRange(startZoneCenter);
				bs.escape = new List<Point>();
				bs.escape.AddRange(escapeField);
			}

			// Runs after every tile's checkObstacle call; afterwards only terrain, trigger,
			// character-controller and wall colliders stay enabled.
			Collider[] colls = GetComponentsInChildren<Collider>();
			foreach(Collider c in colls) {
				if(c is TerrainCollider || c.isTrigger || c is CharacterController 
					|| c.GetComponent<WallBehaviour>()!=null)
					continue;
				c.enabled = false;
			}
		}
		
		private void initVisualCharacters(BattleState bs, BattleController bc) {
			foreach(BattleCharacter bchar in bs.chars) {
				GameObject bchar_prefab;
				string respath = bchar.visualCharResource;
				bchar_prefab = Resources.Load(respath) as GameObject;
				if(bchar_prefab==null) {
					Debug.LogError("Failed Loading resource "+respath+", falling back to barbarian");
					bchar_prefab = Resources.Load("battle/barbarian_accessory",typeof(GameObject)) as GameObject;
				}
				GameObject bchar_obj;
				// Board X maps to world x and board Y to z; the position is set again as a local
				// position after parenting, lifted to 0.1.
				bchar_obj = ((GameObject)Instantiate(bchar_prefab,new Vector3(bchar.position.X,0f,bchar.position.Y),Quaternion.identity));
				bchar_obj.transform.parent = charparent.transform;
				Vector3 locpos = new Vector3(bchar.position.X,0f,bchar.position.Y);
				locpos.y = 0.1f;
				bchar_obj.transform.localPosition = locpos;
				BattleCharAccessory bca = bchar_obj.GetComponent<BattleCharAccessory>();
				BattleCharBehaviour bcb = bchar_obj.GetComponent<BattleCharBehaviour>();
				bcb.data = bchar;
				bcb.setEquipment(bca);
				if(bc!=null)
					bc.forvisual.Add(bchar.uniqueid,bcb);
				bcb.bc = bc;
				bcb.setVisChar(respath);
				bcb.syncFacing();
			}
			// Highlighting is synced a couple of frames later, from bc.forvisual filled above.
			StartCoroutine(reinitHighlight(bs,bc));
		}
		

	/// <summary>
	/// Re-applies equipment on the first spawned behaviour whose data equals bchar; nothing happens
	/// if none matches.
	/// </summary>
	public void UpdateCharacterEquip(BattleCharacter bchar) {
		BattleCharBehaviour[] bcbs = charparent.GetComponentsInChildren<BattleCharBehaviour>();
		foreach(BattleCharBehaviour bcb in bcbs) {
			if(bcb.data==bchar) {
				BattleCharAccessory bca = bcb.GetComponent<BattleCharAccessory>();
				bcb.setEquipment(bca);
				break;
			}
		}
	}

	/// <summary>
	/// Waits two end-of-frame points before syncing highlight state and flagging the current
	/// character.
	/// </summary>
	IEnumerator reinitHighlight(BattleState bs, BattleController bc) {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		foreach(BattleCharacter bchar in bs.chars) {
			BattleCharBehaviour visual = bc.forvisual[bchar.uniqueid];
			visual.syncHighlighting();
			if(bchar.Equals(bs.curChar)) {
				visual.iscurrent = true;
			}
		}
	}


	void Update() {
		if(actioncam != null) {
			if(actioncam.gameObject.activeInHierarchy&&(Time.timeScale != actioncamTimefactor))
			{
				// Eases from 1 to the factor over 2 real seconds; with a factor of 0.3, one second
				// in gives 0.65, and from 2 s on Lerp clamps to exactly 0.3, which ends this
				// branch.
				Time.timeScale = Mathf.Lerp(1f,actioncamTimefactor,(Time.realtimeSinceStartup-timestarted)/2f);
			}
			
			// Runs every frame while an action camera exists, aiming at the last camtgt.
			actioncam.transform.LookAt(camtgt);
		}
		
		if(pressedrotplus||pressedrotminus) {
			// Holding a rotate button ramps speed to ±1 degree per frame over 0.5 s; starting from
			// rest, after 0.25 s it is 0.5.
			rotspeed = Mathf.Lerp(rotinc,rottgt,(Time.realtimeSinceStartup-incstart)/0.5f);
		}
		
		else if(Mathf.Abs(rotspeed) > 0f) {
			// After release, speed falls from rotinc to 0 over 0.25 s; Lerp clamps, so it reaches
			// exactly 0 and rotation stops.
			rotspeed = Mathf.Lerp(rotinc,0f,(Time.realtimeSinceStartup-decstart)/0.25f);
		}
		
		// Rotate about lookingat-Point
		if(rotspeed != 0f) {
			bc.fightcam.transform.RotateAround(lookingat, Vector3.up, rotspeed);
			updateCamAngle();
		}

		// smoothly zoom
		if(msw != 0f) {
			// A scroll of 0.1 lowers the target size by 0.8; a positive scroll zooms in.
			orthotgt = Mathf.Clamp(orthotgt - (msw * 8f),2f,9f);
			TweenOrthoSize.Begin(bc.fightcam, 0.3f, orthotgt);
			msw = 0f;
		}

		if(Input.GetKeyDown(KeyCode.Pause)) {
			Debug.Break();
		}
	}

	public void DirectRotate(float delta) {
		bc.fightcam.transform.RotateAround(lookingat, Vector3.up, delta);
		updateCamAngle();
	}


	public void OnTileClick(Tile globaltile) {
		if(bc != null && !dragging)
			bc.OnTileClick(globaltile);
	}
	
	public void OnTileTooltip(Tile globaltile,bool show) {
		if(bc != null) {
			// A hide request always passes, even mid-drag, so open tooltips can still close.
			if(!dragging || !show)
				bc.OnTileTooltip(globaltile,show);
		}
	}
	
	public void OnTileHover(Tile globaltile, bool isIn) {
		if(bc != null && !dragging)
			bc.OnTileHover(globaltile,isIn);
	}
	
	public void OnScroll(float delta) {
		msw = delta;
	}
	
	/// <summary>
	/// Pressing records the current speed as the ramp start, so switching direction eases through
	/// zero; a release counts only for the direction currently held.
	/// </summary>
	public void OnRotate(bool isLeft, bool isdown) {
		if(isdown)
		{
			if(isLeft) {
				pressedrotplus = true;
				pressedrotminus = false;					
				rottgt = 1.0f;
				rotinc = rotspeed;
				incstart = Time.realtimeSinceStartup;
			}
			else {
				pressedrotplus = false;
				pressedrotminus = true;
				rottgt = -1.0f;
				rotinc = rotspeed;
				incstart = Time.realtimeSinceStartup;				
			}
		}
		else if(isLeft && pressedrotplus) {
			pressedrotplus = false;
			rotinc = rotspeed;
			decstart = Time.realtimeSinceStartup;			
		}
		else if(!isLeft && pressedrotminus) {
			pressedrotminus = false;
			rotinc = rotspeed;
			decstart = Time.realtimeSinceStartup;			
		}
	}
	
	public void OnDragEnd()
	{
		dragging = false;
	}

	public void OnDrag(Vector2 delta) {
		dragging = true;
		Transform tcam = bc.fightcam.transform;
		// Pan speed scales with zoom: size 1 gives 0 and size 8 gives 2, so a 200-pixel drag at
		// size 8 moves 2 units against the drag direction.
		float cpart = (bc.fightcam.camera.orthographicSize - 1f) / 7 * 2;
		Vector3 move = new Vector3(delta.x/-200 * cpart,0,delta.y/-200 * cpart);
		// Turning the move by the camera yaw keeps panning screen-relative; moving lookingat too
		// keeps the rotation pivot under the camera.
		Quaternion rot = Quaternion.Euler(0f,tcam.localRotation.eulerAngles.y,0f);
		move = rot * move;
		lookingat += move;
		tcam.localPosition += move;
	}

	/// <summary>
	/// Walks the path from its last step back through PreviousSteps and stops at the origin tile,
	/// so the origin gets no marker. Each step spawns a marker at its tile's collider height plus
	/// 0.2 and projects its decal onto the terrain.
	/// </summary>
	public void DrawPath(IEnumerable<Tile> path, Tile origin, int maxbp) {
		undrawPath();
		if(path is Path<Tile>) {
			Path<Tile> cur = path as Path<Tile>;
			pathparent = new GameObject().transform;
			pathparent.name = "pp cost "+cur.TotalCost;
			pathparent.parent = pathholder;
			pathparent.localPosition = Vector3.zero;
			pathparent.localScale = Vector3.one;

			m_TerrainToDecalsMatrix = decalsobj.transform.worldToLocalMatrix * Matrix4x4.TRS(terr.transform.position,Quaternion.identity,Vector3.one);

			do {
				Tile stnow = cur.LastStep;
				if(stnow.X==origin.X && stnow.Y==origin.Y)
					break;
				// Tile colliders are found by zero-padded name, e.g. tile (3,12) is "coll_03_12".
				Transform coll = tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}",stnow.X,stnow.Y));
				GameObject ins;
				ins=((GameObject)Instantiate(pathmarker));
				ins.SetActive(true);
				KGFUtility.SetChildrenActiveRecursively(ins,true);
				ins.transform.parent = pathparent;
				ins.transform.localPosition = new Vector3(stnow.X,coll.localPosition.y+0.2f,stnow.Y);
				DS_DecalProjector d = ins.GetComponent<DS_DecalProjector>();
				// cur.TotalCost is the cost of the sub-path ending at this step, so with maxbp 4
				// only steps whose cost so far exceeds 4 use rectangle 1.
				d.uv1RectangleIndex = cur.TotalCost > maxbp ? 1 : 2;
				WrappedDecalProjector wdp = new WrappedDecalProjector(d);
				decalsm.AddProjector(wdp);
				decalsm.Add(terr,m_TerrainToDecalsMatrix);
				decalsmc.CutDecalsPlanes(decalsm);
		        decalsm.OffsetActiveProjectorVertices();


			}while((cur = cur.PreviousSteps)!=null);
			
		    decalsobj.UpdateDecalsMeshes(decalsm);
		}
	}



	/// <summary>
	/// Always rebuilds the decal mesh and hides the line-of-sight line, even when nothing was
	/// drawn.
	/// </summary>
	public void undrawPath() {
		if(pathparent!=null) {
			decalsm.ClearAll(); 
       		Destroy(pathparent.gameObject);
		}
		
       	decalsobj.UpdateDecalsMeshes(decalsm);
		lineren.gameObject.SetActive(false);
	}
	
	public void DrawLOS(IEnumerable<Tile> path, Point origin, Point finaldest, bool isBlocked) {
		undrawPath();
		if(path is Path<Tile>) {
			Path<Tile> finalmove = path as Path<Tile>;
			pathparent = new GameObject().transform;
			pathparent.name = "LOS steps "+finalmove.TotalCost;
			pathparent.parent = pathholder;
			pathparent.localPosition = Vector3.zero;
			pathparent.localScale = Vector3.one;
			// Captured before the loop walks finalmove back, so it stays the path's final step.
			Tile lastTile = finalmove.LastStep;	
			m_TerrainToDecalsMatrix = decalsobj.transform.worldToLocalMatrix * Matrix4x4.TRS(terr.transform.position,Quaternion.identity,Vector3.one);
			do {
				Tile stnow = finalmove.LastStep;
				if(stnow.X==origin.X && stnow.Y==origin.Y)
					break;
				Transform coll = tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}",stnow.X,stnow.Y));
				GameObject ins;
				ins=((GameObject)Instantiate(pathmarker));
				ins.SetActive(true);
				KGFUtility.SetChildrenActiveRecursively(ins,true);
				ins.transform.parent = pathparent;
				ins.transform.localPosition = new Vector3(stnow.X,coll.localPosition.y+0.2f,stnow.Y);
				DS_DecalProjector d = ins.GetComponent<DS_DecalProjector>();
				// The whole trail uses rectangle 3 when the sight line is blocked, otherwise 2.
				d.uv1RectangleIndex = isBlocked ? 3 : 2;
				WrappedDecalProjector wdp = new WrappedDecalProjector(d);
				decalsm.AddProjector(wdp);
				decalsm.Add(terr,m_TerrainToDecalsMatrix);
				decalsmc.CutDecalsPlanes(decalsm);
				decalsm.OffsetActiveProjectorVertices();
			}while((finalmove = finalmove.PreviousSteps)!=null);
			
			decalsobj.UpdateDecalsMeshes(decalsm);
			           
			Transform tileColl = tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}",finaldest.X,finaldest.Y));
			// Line endpoints sit 1 unit above their tiles' collider height.
			Vector3 destPos = new Vector3(finaldest.X, tileColl.localPosition.y+1, finaldest.Y);
			tileColl = tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}",origin.X,origin.Y));
			Vector3 origc = new Vector3(origin.X, tileColl.localPosition.y+1, origin.Y);
			
			Vector3 vert = destPos - origc;
			float avlen = vert.magnitude;
			// When blocked, the line is cut short at the tile named by the last step's
			// LocationStraight.
			if(isBlocked) {
				tileColl = tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}",lastTile.LocationStraight.X,lastTile.LocationStraight.Y));
				Vector3 toBlock = tileColl.localPosition + Vector3.up - origc;
				avlen = toBlock.magnitude;
			}
			vert.Normalize();
			// Splits the length into equal segments: a length of 5.5 gives 5 segments of 1.1 and 6
			// vertices.
			vert *= avlen / Mathf.Floor(avlen);
			int numrays = Mathf.FloorToInt(avlen);
			lineren.SetVertexCount(numrays+1);
			for(int i=0; i<numrays; i++) {
				lineren.SetPosition(i,origc);
				origc+=vert;	
			}
			lineren.SetPosition(numrays,origc);
			
			lineren.gameObject.SetActive(true);
			lineren.GetComponent<HighlightableObject>().ConstantOnImmediate(Color.green);
		}
	}

	/// <summary>
	/// A start zone is drawn 1 + 2*startZoneSize tiles wide, e.g. 9 for size 4; each escape field
	/// covers one tile.
	/// </summary>
	void OnDrawGizmos() {
		if(showZones) {
			Gizmos.color = new Color(Color.cyan.r,Color.cyan.g,Color.cyan.b,0.3f);
			foreach(Point p in startZoneCenter)
				Gizmos.DrawCube(new Vector3(transform.position.x+p.X,transform.position.y,transform.position.z+p.Y),new Vector3(1.0f+(startZoneSize*2),0.2f,1.0f+(startZoneSize*2)));
			Gizmos.color = new Color(Color.magenta.r,Color.magenta.g,Color.magenta.b,0.3f);
			foreach(Point p in escapeField)
				Gizmos.DrawCube(new Vector3(transform.position.x+p.X,transform.position.y,transform.position.z+p.Y),new Vector3(1.0f,0.3f,1.0f));
	
		}
	}
}
