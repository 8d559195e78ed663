using System;

/// <summary>
/// Custom String Extensions
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// String version of contains that includes comparison operators
    /// </summary>
    /// <param name="str">String to compare</param>
    /// <param name="substr">Substring we're trying to find</param>
    /// <param name="cmp">comparison operator to test</param>
    /// <returns></returns>
    public static bool Contains(this string str, string substr, StringComparison cmp)
    {
        // A null substr throws here. A null str throws a NullReferenceException from IndexOf
        // below.
        if (substr == null)
        {
            throw new ArgumentNullException("substring substring", substr + " cannot be null.");
        }
        else if (!Enum.IsDefined(typeof(StringComparison), cmp))
        {
            // This rejects integers cast to StringComparison that match no defined member.
            throw new ArgumentException("comp is not a member of", "StringComparison, comp");
        }

        // IndexOf with an empty substring returns 0, so an empty substr always gives true.
        return str.IndexOf(substr, cmp) >= 0;
    }
}
