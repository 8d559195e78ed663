using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Handles Triggering Events & Actions from UI Elements. Execute All event inside via animation callback
/// </summary>
[DisallowMultipleComponent]
public class EventsTriggerController : MonoBehaviour
{
  /// <summary>
  /// Maps an animation event key to the actions it fires. A key holds one list, and a later
  /// registration under the same key replaces the earlier one.
  /// </summary>
  public Dictionary<string, List<TriggerableActions>> storedEventsToTrigger = new Dictionary<string, List<TriggerableActions>>();

  /// <summary>
  /// Listen to dipatched events,  from the other controllers, and wire up our local variable
  /// </summary>
  public void RecieveEventToAdd(string _key, List<TriggerableActions> _eventActions)
  {
		if (storedEventsToTrigger.ContainsKey(_key))
    {
			Debug.Log("Attempted to Add key already inside dictionary. Clearing entry and readding. Key: " + _key);
      // Dropping the old entry first is what lets the Add below run without throwing on a
      // duplicate key.
      storedEventsToTrigger.Remove(_key);
    }

    storedEventsToTrigger.Add(_key, _eventActions);
  }

  /// <summary>
  /// Watch for calls from the animation event to trigger custom actions
  /// </summary>
  public void AnimationEventTriggered(string _key)
  {
    bool found = storedEventsToTrigger.TryGetValue(_key, out var foundActions);    
    if (!found)
    {
      Debug.LogWarning("Failed to execute action from event, as it wasn't found in the dictionary. Attempted Key: " + _key);
      return;
		}

    // Actions run in list order. An unknown key only logs a warning, so a typo in an animation
    // event fails quietly.
    foundActions.ForEach(action => { action.Execute(); });
  }

}
