/*
 * Raises a number after the last space by one, so 'Idle 2' becomes 'Idle 3'; otherwise it appends
 * ' 1', so 'Idle' becomes 'Idle 1'.
 */
using Evleren.Core.Utils;
using UnityEngine;

namespace Wellatec.Ardent.Utils
{
	public static class StringFormattingUtils
	{
		public static string IncrementGivenString(this string _givenString)
		{
			var indexOfSpace = _givenString.LastIndexOf(" ");
			if (indexOfSpace > 0)
			{
				var stateName = _givenString.Substring(0, indexOfSpace);
				if (int.TryParse(_givenString.Substring(indexOfSpace), out var value))
				{
					return stateName + " " + ++value;
				}
			}
			return _givenString + " 1";
		}
	}
}
