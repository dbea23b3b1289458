// Stand-in for the engine's WWW (and WWWForm): only local loads, from a "file://" URL or a plain
// path. The file is read at once, so the load is done when made; error tells a missing file.
// Art and sound are blank: texture and GetAudioClip give placeholders named after the file.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW
	{
		readonly string _url;
		readonly byte[] _bytes;
		readonly string _error;

		public WWW(string url)
		{
			_url = url ?? "";
			string path = _url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? _url.Substring(7) : _url;
			try {
				_bytes = File.ReadAllBytes(path);
			} catch (Exception e) {
				_error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + path : e.Message;
			}
		}

		public bool isDone { get { return true; } }
		public string error { get { return _error; } }
		public byte[] bytes { get { return _bytes ?? new byte[0]; } }
		public string text { get { return _bytes != null ? System.Text.Encoding.UTF8.GetString(_bytes) : ""; } }

		string FileName { get { return Path.GetFileNameWithoutExtension(_url); } }

		public Texture2D texture { get { return new Texture2D { name = FileName }; } }

		public AudioClip audioClip { get { return GetAudioClip(false); } }
		public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			return _bytes != null ? AudioClip.Placeholder(FileName, AudioClip.PlaceholderLength) : null;
		}
	}

	// a form to post to a server: the scripts only name it
	public class WWWForm
	{
	}
}
