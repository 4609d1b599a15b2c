// Stand-in for Unity's UnityEngine.WWW: there is no network here. A URL is answered with the file named by its last
// path segment in the folder set by GAME_WWW_DIR; otherwise the request ends with an error. Yield it to wait.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		readonly string _error;
		readonly byte[] _bytes = new byte[0];

		public WWW(string url)
		{
			this.url = url;
			string file = FileFor(url);
			if (file != null && File.Exists(file))
				_bytes = File.ReadAllBytes(file);
			else
				_error = "Cannot connect to destination host";
		}

		static string FileFor(string url)
		{
			string dir = Environment.GetEnvironmentVariable("GAME_WWW_DIR");
			if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(url))
				return null;
			string path = url;
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri))
				path = uri.AbsolutePath;
			else
			{
				int query = path.IndexOfAny(new[] { '?', '#' });
				if (query >= 0)
					path = path.Substring(0, query);
			}
			string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
				return null;
			return Path.Combine(dir, name);
		}

		public string url { get; private set; }

		public bool isDone { get { return true; } }

		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { return _error; } }

		public byte[] bytes { get { return _bytes; } }

		public string text { get { return Encoding.UTF8.GetString(_bytes); } }

		// The downloaded image as a texture sized from its header.
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(_bytes);
				return t;
			}
		}

		// Nothing native is held here.
		public void Dispose() { }
	}
}
