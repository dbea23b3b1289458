// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture): art is blank, so they
// are placeholders that only carry a name and a size.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width = 1;
		public int height = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		// the texture that reads (Texture2D.ReadPixels) take from; null for the screen
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}
}
