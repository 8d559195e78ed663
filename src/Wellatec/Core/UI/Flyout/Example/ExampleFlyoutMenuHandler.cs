/*
 * Holds fixed sample labels for a three-level flyout menu, filled once in the constructor: four
 * top-level entries, three second-level and three third-level.
 */
using static Wellatec.Core.UI.Flyout.Example.ExampleFlyoutMenuHandler;
using Sirenix.OdinInspector;
using Wellatec.Core.Audio;
using Evleren.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Wellatec.Core.UI.Flyout.Example
{
	#region EXAMPLE CLASSES
	public class ExampleFlyoutMenuHandler
	{
		public List<string> topLevel = new List<string>();
		public List<string> secondLevel = new List<string>();
		public List<string> thirdLevel = new List<string>();

		/// <summary>
		/// The three lists are independent; nothing in this class ties an entry to a parent in the
		/// level above.
		/// </summary>
		public ExampleFlyoutMenuHandler()
		{
			topLevel.Add("Environment");
			topLevel.Add("Misc.");
			topLevel.Add("Traps");
			topLevel.Add("NPCs");
			secondLevel.Add("Trees");
			secondLevel.Add("Rocks");
			secondLevel.Add("Bushes");
			thirdLevel.Add("Tree 1");
			thirdLevel.Add("Tree 2");
			thirdLevel.Add("Falling Leaves");
		}
	}	
	#endregion
}
