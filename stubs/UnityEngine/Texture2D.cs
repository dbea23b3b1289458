// Stand-in for the engine's textures: blank placeholders that only carry a name and a size.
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
}
