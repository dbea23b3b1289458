// Stand-in for the highlighting system's highlightable object (HighlightableObject): the outline
// glow of an object in a colour: ConstantOn fades it in, ConstantOnImmediate shows it at once,
// ConstantOff fades it out and Off ends it at once. Nothing is drawn; it keeps the state and the
// materials of the renderers it outlines.
using System.Collections.Generic;
using UnityEngine;

public class HighlightableObject : MonoBehaviour
{
	const float FadeTime = 0.25f;

	public bool constantly;
	public Color constantColor = Color.yellow;
	// how far the constant glow is faded in, 0..1
	public float constantIntensity;
	public List<Material> materials = new List<Material>();

	void Awake()
	{
		ReinitMaterials();
	}

	public void ConstantOn(Color color)
	{
		constantColor = color;
		constantly = true;
	}

	public void ConstantOnImmediate(Color color)
	{
		ConstantOn(color);
		constantIntensity = 1f;
	}

	public void ConstantOff()
	{
		constantly = false;
	}

	// switches all glow off
	public void Off()
	{
		constantly = false;
		constantIntensity = 0f;
	}

	// collects the materials of the renderers beneath the object anew (after they changed)
	public void ReinitMaterials()
	{
		materials.Clear();
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			materials.AddRange(r.materials);
	}

	void Update()
	{
		float step = Time.deltaTime / FadeTime;
		constantIntensity = Mathf.Clamp01(constantIntensity + (constantly ? step : -step));
	}
}
