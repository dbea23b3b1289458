// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture): art is blank, so they
// are placeholders that carry a name and a size; their pixels are all clear (transparent black).
using System;
using System.IO;
using System.IO.Compression;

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

		// copies a block of the active render target (blank, like everything drawn here) into the
		// texture at (destX, destY); a block outside the texture is an error, as in the engine
		public void ReadPixels(Rect source, int destX, int destY)
		{
			if (destX < 0 || destY < 0 || destX + source.width > width || destY + source.height > height)
				Debug.LogError("Trying to read pixels out of bounds: " + source + " at " + destX + ", " + destY + " into " + width + "x" + height);
		}

		// the texture as a PNG file (8 bit RGBA, every pixel clear)
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * 4];  // filter byte 0, then the pixels
				for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, width);
			BigEndian(header, 4, height);
			header[8] = 8;   // bits per channel
			header[9] = 6;   // RGBA
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BigEndian(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4], crc = new byte[4];
			BigEndian(len, 0, data.Length);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			BigEndian(crc, 0, (int)Crc32(body));
			s.Write(len, 0, 4);
			s.Write(body, 0, body.Length);
			s.Write(crc, 0, 4);
		}

		static uint Crc32(byte[] data)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in data) {
				c ^= b;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}
	}

	public class RenderTexture : Texture
	{
		// the texture that reads (Texture2D.ReadPixels) take from; null for the screen
		public static RenderTexture active;
	}
}
