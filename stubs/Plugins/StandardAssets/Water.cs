// Stand-in for the standard assets' water (Water, WaterBase, WaterQuality): nothing is rendered, so
// the water scripts keep the drawing mode and quality that the game chooses for them.
using UnityEngine;

public enum WaterQuality { High, Medium, Low }

public class Water : MonoBehaviour
{
	public enum WaterMode { Simple, Reflective, Refractive }

	public WaterMode m_WaterMode = WaterMode.Refractive;
}

public class WaterBase : MonoBehaviour
{
	public WaterQuality waterQuality = WaterQuality.High;
}
