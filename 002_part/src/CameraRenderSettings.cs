using UnityEngine;

/// <summary>
/// The ambient light of one camera, kept apart from the scene's RenderSettings: TimeDisplayControl
/// sets it for the camera that draws the sky clock. Nothing is drawn here, so it is plain state.
/// </summary>
public class CameraRenderSettings : MonoBehaviour {
	public Color ambientLight;
}
