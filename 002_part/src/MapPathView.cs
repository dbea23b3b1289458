using UnityEngine;

public class MapPathView : MonoBehaviour {
    public string townFrom, townTo;
    public PRIVIVAN.RouteType type;

    public PRIVIVAN.Model.TravelRoute route;
    public MapPathSpline spline;

    // Use this for initialization
    void Start () {
        initspline();
    }

    public void initspline()
    {
        // Reads the nodes of the iTweenPath on this object, so one must be attached before Start
        // runs.
        spline = new MapPathSpline(gameObject.GetComponent<iTweenPath>().nodes);      
    }
	
  // Update is called once per frame
  void Update () {
	
  }
}
