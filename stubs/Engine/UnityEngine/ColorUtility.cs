// Stands in for the engine's UnityEngine.ColorUtility (HTML colour string parsing).
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Parses HTML colour strings.</summary>
    public static class ColorUtility
    {
        /// <summary>Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA"; alpha is 1 when not given.</summary>
        public static bool TryParseHtmlString(string _htmlString, out Color _color)
        {
            _color = default(Color);
            if (string.IsNullOrEmpty(_htmlString) || _htmlString[0] != '#')
            {
                return false;
            }
            string hex = _htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                // Short forms repeat each digit: "#fa0" is "#ffaa00".
                string longForm = string.Empty;
                foreach (char digit in hex)
                {
                    longForm += new string(digit, 2);
                }
                hex = longForm;
            }
            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            _color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}
