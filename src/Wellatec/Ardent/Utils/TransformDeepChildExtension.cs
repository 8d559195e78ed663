/*
 * Searches a Transform hierarchy by name, and every name test ignores case under the current
 * culture. Most searches are breadth-first with a queue, so the shallowest match wins.
 * FindDeepChildDepth instead recurses and returns the first match in depth-first order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wellatec.Ardent.Utils
{
	public static class TransformDeepChildExtension
	{
		/// <summary>
		/// The parent itself is checked first, so a parent with the sought name returns itself. A
		/// null or empty name returns null.
		/// </summary>
		public static Transform FindDeepChildBreadth(this Transform _parent, string _name)
		{
			if (string.IsNullOrEmpty(_name))
			{
				return null;
			}
			
			var queue = new Queue<Transform>();
			queue.Enqueue(_parent);
			while(queue.Count > 0)
			{
				var child = queue.Dequeue();
				if (child.name.Equals(_name, StringComparison.CurrentCultureIgnoreCase))
					return child;
				foreach(Transform t in child)
					queue.Enqueue(t);
			}
			
			return null;
		}

		/// <summary>
		/// Includes the parent if its name matches, and lists matches from shallowest to deepest.
		/// </summary>
		public static List<Transform> FindAllChildren(this Transform _parent, string _name)
		{
			var childTransforms = new List<Transform>();
			var queue           = new Queue<Transform>();
			queue.Enqueue(_parent);
			while (queue.Count > 0)
			{
				var child = queue.Dequeue();
				if (child.name.Equals(_name, StringComparison.CurrentCultureIgnoreCase))
				{
					childTransforms.Add(child);
				}

				foreach (Transform t in child)
				{
					queue.Enqueue(t);
				}
			}
			
			return childTransforms;
		}

		/// <summary>
		/// Returns every descendant except the parent, in breadth-first order.
		/// </summary>
		public static List<Transform> ReturnAllChildrenUnderParent(this Transform _parent)
		{
			var childTransforms = new List<Transform>();
			var queue           = new Queue<Transform>();
			
			foreach (Transform t in _parent)
			{
				queue.Enqueue(t);
			}

			while (queue.Count > 0)
			{
				var child = queue.Dequeue();
				childTransforms.Add(child);
				foreach (Transform t in child)
				{
					queue.Enqueue(t);
				}
			}
			
			return childTransforms;
		}

		/// <summary>
		/// Looks for a descendant at any depth named like the parent, while
		/// DoesParentHaveChildWithName below checks only direct children.
		/// </summary>
		public static bool FindIfChildrenHaveSameName(this Transform _parent)
		{
			var queue = new Queue<Transform>();
			
			foreach (Transform t in _parent)
			{
				queue.Enqueue(t);
			}
			
			while(queue.Count > 0)
			{
				var child = queue.Dequeue();
				if (child.name.Equals(_parent.name, StringComparison.CurrentCultureIgnoreCase))
					return true;
				foreach(Transform t in child)
					queue.Enqueue(t);
			}
			
			return false;
		}

		public static bool DoesParentHaveChildWithName(this Transform _parent)
		{
			foreach (Transform child in _parent)
			{
				if (child.name.Equals(_parent.name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			
			return false;
		}
		
		public static bool DoesParentHaveChildWithName(this Transform _parent, string _childName)
		{
			foreach (Transform child in _parent)
			{
				if (child.name.Equals(_childName, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Tests only the descendants, never the parent. Each earlier child's subtree is searched
		/// fully before the next child.
		/// </summary>
		public static Transform FindDeepChildDepth(this Transform _parent, string _name)
		{
			foreach(Transform child in _parent)
			{
				if(child.name.Equals(_name, StringComparison.CurrentCultureIgnoreCase))
					return child;
				var found = FindDeepChildDepth(child, _name);
				if (found != null)
					return found;
			}

			return null;
		}
	}
}
