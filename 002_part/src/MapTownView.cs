/*
 * A clickable town marker on the travel map. Its pointer callbacks feed the MapView in mv, and one
 * light object shows its state. The hover, selected and target setters each refresh that light. A
 * click selects the town only when isReady is true.
 */
using UnityEngine;

public class MapTownView : MonoBehaviour {
    public string intname = string.Empty;
    public Color lightCurrent = Color.white;
    public Color lightHover = Color.green;
    public Color lightSeaTarget = Color.blue;
    public Color lightLandTarget = Color.yellow;

    public GameObject selLight;
    public MapView mv;
    public TextMesh flyText;

    Color targetCol;

#region ready
    public bool isReady = false;
#endregion

    private bool _sel = false;
    private bool _hover = false;
    private bool _seatarget = false;
    
    public bool hover
    {
      get { return _hover; }
      set
      {
        _hover = value;
        UpdateLight();
      }
    }

    public bool selected
    {
      get { return _sel; }
      set
      {
        _sel = value;
        UpdateLight();
      }
    }

    public bool seatarget
    {
        get { return _seatarget; }
        set {
            if (value)
                targetCol = lightSeaTarget;

            _seatarget = value;
            UpdateLight();
        }
    }

    /// <summary>
    /// Shares _seatarget with seatarget, so only the light colour differs; setting false keeps the
    /// last colour in targetCol.
    /// </summary>
    public bool landtarget {
        get { return _seatarget; }
        set {
            if (value)
                targetCol = lightLandTarget;

            _seatarget = value;
            UpdateLight();
        }
    }

	// Use this for initialization
	void Start () {
        selLight.SetActive(false);
	}

    public string townname
    {
        get { return CraftyLocalization.Loca(intname + "_0"); }
    }

    void OnTooltip(bool isIn) 
    { 
        // No tooltip is shown while the map camera is flying; in empty map mode the tooltip gets
        // an explicit zero position.
        if (isIn && !mv.animating)
        {
            if (mv.mapmode != string.Empty)
                UICraftyTooltip.ShowText(townname, CraftyLocalization.Loca("maptext_" + intname));
            else
                UICraftyTooltip.ShowText(townname, CraftyLocalization.Loca("maptext_" + intname), new Vector3(0, 0, 0));
        } else 
            UICraftyTooltip.ShowText(null, string.Empty); 
    }

    void OnHover(bool isIn)
    {
      hover = isIn;
      // Hovering also lights or hides this town's routes on the map.
      mv.highlightRoads(intname, isIn);
    }

    void OnClick()
    {
        if (isReady)
            mv.selectTown(this);
        else
            Messagebox.showWarn("Town " + townname + " is not ready yet", false);
    }

    /// <summary>
    /// The light is on when the town is hovered, selected or targeted, and its colour follows the
    /// order hover, then target, then current. Example: selected and a sea target but not hovered
    /// gives lightSeaTarget.
    /// </summary>
    private void UpdateLight()
    {
      if (selLight != null) {
        selLight.SetActive(_hover || _sel || _seatarget);
        if (selLight.activeSelf)
        {
          if (_hover)
            selLight.light.color = lightHover; 
          else 
            if (_seatarget)
              selLight.light.color = targetCol;
            else
              selLight.light.color = lightCurrent;
        }
      }

    }
}
