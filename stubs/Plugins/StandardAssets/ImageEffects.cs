// Stand-in for the standard assets' image effects on a camera (MotionBlur, Vignetting,
// DepthOfFieldScatter): nothing is rendered, so each is only a script that the game switches on
// and off (enabled).
using UnityEngine;

public class MotionBlur : MonoBehaviour
{
}

public class Vignetting : MonoBehaviour
{
}

public class DepthOfFieldScatter : MonoBehaviour
{
}
