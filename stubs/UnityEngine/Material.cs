// Stand-in for the engine's Material: art is blank; it keeps its colour and main texture.
namespace UnityEngine
{
	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
	}
}
