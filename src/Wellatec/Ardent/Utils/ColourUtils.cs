/*
 * Turns an HTML colour string into a Color, replacing any parsed alpha with _alpha clamped to 0–1.
 */
using UnityEngine;

namespace Wellatec.Ardent.Utils
{
	public static class ColourUtils
	{
		public static Color ConvertHexToColorObject(string _hexCode, float _alpha = 1.0f)
		{
			ColorUtility.TryParseHtmlString(_hexCode, out var newColour);
			return new Color(newColour.r, newColour.g, newColour.b, Mathf.Clamp01(_alpha));
		}
	}
}
