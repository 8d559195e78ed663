/*
 * Builds and resolves path strings that name a GameObject by joining the names from its root down
 * with '|'. GetGUIDFromGameObject and GetGUIDFromArray produce such strings. SplitGUID and
 * FindGameObjectFromGUID turn one back into an object by walking the names below a given parent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wellatec.Ardent.Utils
{
    public static class GameObjectGUIDUtils
    {
	    public static GameObject FindGameObjectFromGUID(Transform _parent, string _GUID)
	    {
		    if (_parent == null)
		    {
			    Debug.LogError("Attempted Parent to find GUID from is null. GUID: " + _GUID);
			    return null;
		    }
		    
		    if (string.IsNullOrEmpty(_GUID))
		    {
			    return null;
		    }
	        
		    var splitGuid    = SplitGUID(_GUID)?.ToList();
		    if (splitGuid == null)
		    {
			    return null;
		    }
		    // Searching starts after the segment that matches the parent's name. If the parent's
		    // name is absent, IndexOf gives -1 and searching starts at the first segment, which
		    // FindDeepChildBreadth can match against the parent itself.
		    var parentIndex = splitGuid.IndexOf(_parent.name) + 1;
		    if (parentIndex == -1)
		    {
			    parentIndex = 0;
		    }
		    
		    var foundObject  = _parent;
		    // A first segment with either of these names is renamed to the parent's name, so
		    // searching it matches the parent.
		    if (splitGuid[0] == "InteractableBase" || splitGuid[0] == "Prefab Mode in Context")
		    {
			    splitGuid[0] = foundObject.name;
		    }
	        
		    for (int i = parentIndex; i < splitGuid.Count; i++)
		    {
			    // Each segment is sought breadth-first anywhere below the last match, not only
			    // among direct children, and matched case-insensitively. One failed segment fails
			    // the whole lookup.
			    var newObject = foundObject.FindDeepChildBreadth(splitGuid[i]);
			    if (newObject != null)
			    {
				    foundObject = newObject;
			    }
			    else
			    {
				    Debug.LogError("Couldn't find GUID when iterating over Split GUID. Full GUID: " + _GUID + ". Failed Name: " + splitGuid[i]);
				    return null;
			    }
		    }

		    return foundObject.gameObject;
	    }

	    public static string GetGUIDFromGameObject(GameObject _gameObject)
        {
	        // The queue never holds more than one transform. It walks up one parent at a time,
	        // putting each name in front. Example: Root > Arm > Hand gives 'Root|Arm|Hand'. A
	        // parent named 'Prefab Mode in Context' ends the walk without adding its name.
	        var objectsToSearch = new Queue<Transform>();
            var guid = string.Empty;
	        objectsToSearch.Enqueue(_gameObject.transform);
            while (objectsToSearch.Count > 0)
            {
                var objectToSearchThrough = objectsToSearch.Dequeue();
	            if (guid != string.Empty)
	            {
		            guid = objectToSearchThrough.name + '|' + guid;
	            }
	            else
	            {
		            guid = objectToSearchThrough.name;
	            }
	            if (objectToSearchThrough.parent == null || objectToSearchThrough.parent.name == "Prefab Mode in Context")
	            {
		            continue;
	            }
	            objectsToSearch.Enqueue(objectToSearchThrough.parent);
            }
	        
            return guid;
        }

        public static string GetGUIDFromArray(string[] _guidArray)
        {
            var returnString = string.Empty;
            foreach (var guid in _guidArray)
            {
	            if (returnString != string.Empty)
	            {
		            returnString = returnString + '|' + guid;
	            }
	            else
	            {
		            returnString = guid;
	            }
            }

            return returnString;
        }

	    public static string[] SplitGUID(string _GUID)
	    {
		    if (string.IsNullOrEmpty(_GUID))
		    {
			    return null;
		    }
		    var splitName = _GUID.Split('|');
		    // A string with no '|' is treated as invalid, so a single-name GUID resolves to null
		    // in FindGameObjectFromGUID.
		    if (splitName.Length < 2)
		    {
			    Debug.LogWarning("Couldn't Split GUID: " + _GUID);
			    return null;
		    }

		    return splitName;
	    }
    }
}
