/*
 * A building that marks a start point beside it. getStartPos adds to the object's position its
 * startoffset, turned by the object's rotation and then by a further startrotation yaw about world
 * up. getStartRot gives the matching heading, and OnDrawGizmosSelected draws the point in the
 * editor using the same maths.
 */
using UnityEngine;

public class Signpost : BuildingData {

    public float startrotation = 0f;
    public Vector3 startoffset = new Vector3(2f, 0f, 0f);
	
	public Vector3 getStartPos(bool local = true) {
        Quaternion locRot = this.transform.rotation;
        Quaternion rotDir = Quaternion.Euler(0f, startrotation, 0f);
        // For example, with the object at yaw 0 and startrotation 90, the offset (2, 0, 0) becomes
        // (0, 0, -2).
        locRot = rotDir * locRot;
        Vector3 locOff = startoffset;
        locOff = locRot * locOff;
        if (local)
        {
            // The offset is turned by the world rotation in both cases; only the base position
            // differs.
            return this.transform.localPosition + locOff;
        }
        else
        {
            return this.transform.position + locOff;
        }
	}

    public float getStartRot() {
        return this.transform.rotation.eulerAngles.y + startrotation;
    }

    void OnDrawGizmosSelected() {
        Quaternion locRot = this.transform.rotation;
        Quaternion rotDir = Quaternion.Euler(0f, startrotation, 0f);
        locRot = rotDir * locRot;
        Vector3 locOff = startoffset;
        locOff = locRot * locOff;
        Vector3 absPos = this.transform.position + locOff;
        Debug.DrawRay(absPos, locOff.normalized * 0.25f, Color.red);
        Gizmos.DrawIcon(absPos, "gizmo_editor_entry.png");
    }
}
