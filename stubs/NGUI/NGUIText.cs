// Stand-in for NGUI: NGUIText, the colour codes of label texts ([RRGGBB] ... [-]).
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUIText
{
	private static readonly Regex s_symbols = new Regex(@"\[(?:[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[bius]|/?su[bp]|/?url(?:=[^\]]*)?|c|/c)\]");

	/// <summary>The colour as the six hex digits of a [RRGGBB] code.</summary>
	public static string EncodeColor(Color c)
	{
		int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
		int g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
		int b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
		return string.Format("{0:X2}{1:X2}{2:X2}", r, g, b);
	}

	/// <summary>The text without its colour and style codes.</summary>
	internal static string StripSymbols(string text)
	{
		return string.IsNullOrEmpty(text) ? text : s_symbols.Replace(text, "");
	}
}
