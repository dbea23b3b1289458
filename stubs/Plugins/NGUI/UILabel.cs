// Stand-in for the NGUI UI toolkit's text widget (UILabel): keeps its text, colour and wrap width
// and measures the text with the blank font: every glyph is half a font size wide, every line one
// font size high (the transform's scale is the font size in pixels). Colour codes such as [FFFFFF]
// and [-] take no room. Lines wrap at lineWidth pixels when it is set.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UILabel : UIWidget
{
	const float GlyphWidth = 0.5f;

	[SerializeField] string mText = "";
	[SerializeField] int mLineWidth;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	// the wrap width in pixels; 0 wraps nothing
	public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; } }

	// the measured size in font sizes: the longest line's width and the number of lines
	public override Vector2 relativeSize {
		get {
			List<string> lines = WrappedLines();
			int longest = 0;
			foreach (string l in lines)
				if (l.Length > longest) longest = l.Length;
			return new Vector2(Mathf.Max(1, longest) * GlyphWidth, lines.Count);
		}
	}

	// the text as shown: colour codes removed, wrapped at lineWidth
	List<string> WrappedLines()
	{
		float fontSize = Mathf.Abs(cachedTransform.localScale.x);
		int maxChars = (mLineWidth > 0 && fontSize > 0f) ? Mathf.Max(1, Mathf.FloorToInt(mLineWidth / (fontSize * GlyphWidth))) : int.MaxValue;
		List<string> result = new List<string>();
		foreach (string paragraph in StripCodes(mText).Split('\n')) {
			StringBuilder line = new StringBuilder();
			foreach (string word in paragraph.Split(' ')) {
				if (line.Length > 0 && line.Length + 1 + word.Length > maxChars) {
					result.Add(line.ToString());
					line.Length = 0;
				}
				if (line.Length > 0) line.Append(' ');
				line.Append(word);
			}
			result.Add(line.ToString());
		}
		return result;
	}

	// the text without colour codes: [RRGGBB] starts a colour, [-] ends it
	public static string StripCodes(string text)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < text.Length; i++) {
			if (text[i] == '[') {
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') {
					i += 2;
					continue;
				}
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text.Substring(i + 1, 6))) {
					i += 7;
					continue;
				}
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}

	static bool IsHex(string s)
	{
		foreach (char c in s)
			if (!System.Uri.IsHexDigit(c)) return false;
		return true;
	}
}
