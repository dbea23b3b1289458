using UnityEngine;
using PRIVIVAN.Model;

public class WallBehaviour : MonoBehaviour
{
    public GameObject big;
    public GameObject small;
    

    public void updateUsedWallElement(float camangle) {
        float thisangle = transform.localRotation.eulerAngles.y;
        // Big model only when the wall is more than 90 degrees from the camera; the +360 and -360
        // terms cover the wrap either way, e.g. wall 10 and camera 350 differ by 20, as do wall 350
        // and camera 10.
        bool usebig = Mathf.Abs(thisangle - camangle) > 90 && Mathf.Abs(thisangle - camangle + 360) > 90 && Mathf.Abs(thisangle - camangle - 360) > 90;
        // Only touches the objects when they are out of step.
        if (big.activeInHierarchy != usebig || small.activeInHierarchy != !usebig) {
            big.SetActive(usebig);
            small.SetActive(!usebig);
        }
    }
}
