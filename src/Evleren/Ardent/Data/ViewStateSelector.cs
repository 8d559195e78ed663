/*
 * Keeps per-object lists of view states (Approach and View) and interactables, fills them from a
 * scriptable asset at runtime, and switches which child objects and interactables are shown.
 * InitViewStateData copies the asset's lists and resolves stored GUIDs to child objects once.
 * ToggleVisData calls it if needed, disables everything through DisableAllGameObjectStates, then
 * enables one chosen state entry and the requested interactables. A successful toggle also sets
 * the object's uniform scale and Y rotation. RefreshInteractables rebuilds the interactable list
 * from child components, but only when no asset is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evleren.Ardent.Data
{
	[Serializable, ExecuteAlways, DisallowMultipleComponent]
	public class ViewStateSelector : MonoBehaviour
	{
		public const float ScriptVersion = 3;

		[HideInInspector]
		public string stageTransformName = string.Empty;
		[HideInInspector]
		public List<StateType> Approach = new List<StateType>();
		[HideInInspector]
		public List<StateType> View = new List<StateType>();
		[HideInInspector]
		public List<Interactable> interactables = new List<Interactable>();

		[HideInInspector]
		public Vector3 originalScale;

		public VisState playModeSelectedState { get; private set; }

		public ViewStateScriptable viewstateScriptable;
		
		private EventsTriggerController m_myEventTriggerController;

		[HideInInspector]
		public bool initialised = false;

		private void Awake()
		{
			if (Application.isPlaying)
			{
				// Only in play mode: make sure an EventsTriggerController exists, because
				// InitViewStateData hands it to every interactable; in edit mode the field stays
				// null.
				if (!gameObject.TryGetComponent(out m_myEventTriggerController))
				{
					m_myEventTriggerController = gameObject.AddComponent<EventsTriggerController>();
				}
			}
		}

		private void OnDestroy()
		{
			CleanUpViewStateData();
		}

		public void InitViewStateData()
		{
			// Runs once per component; the flag is a serialized public field, so a saved true
			// value also skips this.
			if (initialised) { return; }
			if (!viewstateScriptable) { return; }

			stageTransformName = viewstateScriptable.stageTransformName;

			Approach.Clear();
			View.Clear();
			interactables.Clear();

			// The lists are replaced by what the asset's copy methods return; FillListData below
			// then resolves their stored GUIDs against this object's hierarchy.
			Approach = viewstateScriptable.DeepCopyApproachData();
			View = viewstateScriptable.DeepCopyViewData();
			interactables = viewstateScriptable.DeepCopyInteractableData();

			// Each entry rebuilds selectedObjects from its selectedObjectsGUID under this object;
			// GUIDs with no matching child are dropped.
			Approach.ForEach((data) => { data.FillListData(gameObject); });
			View.ForEach((data) => { data.FillListData(gameObject); });
			interactables.ForEach((data) => { data.FillListData(gameObject, m_myEventTriggerController); });

			initialised = true;
		}

		private void CleanUpViewStateData()
		{
			foreach (Interactable interact in interactables)
			{
				interact.ClearActiveActions();
			}
		}
		public void RefreshInteractables()
		{
			// Works only when no asset is assigned; with an asset, the interactables come from
			// InitViewStateData instead.
			if (viewstateScriptable) { return; }

			InteractableComponent[] interactableComponents = GetComponentsInChildren<InteractableComponent>(true);

			interactables.Clear();

			// A component is skipped if it has its own asset, or if its selectedInteractable
			// already belongs to some Approach or View state; each remaining one becomes a new
			// Interactable with only a name and an object.
			foreach (InteractableComponent comp in interactableComponents)
			{
				if (comp.interactableScriptable)
				{
					continue;
				}

				var foundApproach = Approach.Find((createdState) => 
				{
					return createdState.selectedObjects.Contains(comp.selectedInteractable);
				});
				if (foundApproach != null)
				{
					continue;
				}

				var foundView = View.Find((createdState) =>
				{
					return createdState.selectedObjects.Contains(comp.selectedInteractable);
				});
				
				if (foundView != null)
				{
					continue;
				}

				Interactable newInteract = new Interactable() { interactableName = comp.interactableName, selectedInteractable = comp.selectedInteractable };
				interactables.Add(newInteract);
			}
		}

		public ReturnableViewStates GetViewableStatesData()
		{
			// Hands out the live lists, not copies, so callers that change them change this
			// component's state.
			return new ReturnableViewStates() { stageName = stageTransformName, viewableApproach = Approach, viewableView = View, viewableInteractables = interactables };
		}

		public void ToggleVisData(VisState _stateToToggle, int _indexChosen, List<string> _interactablesToEnable, float _rotation = 0f)
		{
			if (initialised == false)
			{ InitViewStateData(); }

			Debug.LogFormat("Toggling data in ViewableStateSelector. State: {0}. Index to toggle: {1}. Interactables count: {2}", _stateToToggle, _indexChosen, _interactablesToEnable.Count);
			// Everything is switched off first, even when the checks below return early, so a
			// rejected request leaves nothing shown.
			DisableAllGameObjectStates();

			List<StateType> stateToActOn = null;
			// Approach uses a scale of 0.167 and the View-like states use 0.3334; any other state
			// leaves stateToActOn null and returns below.
			float amountToScaleObject = 0.3334f;

			switch (_stateToToggle)
			{
				case VisState.e_Approach:
					stateToActOn = Approach;
					amountToScaleObject = 0.167f;
					break;
				case VisState.e_View:
				case VisState.e_Reveal:
				case VisState.e_Resolve:
					stateToActOn = View;
					amountToScaleObject = 0.3334f;
					break;
				default:
					break;
			}

			// This is set before validation, so a rejected toggle still changes
			// playModeSelectedState.
			playModeSelectedState = _stateToToggle;

			if (stateToActOn == null || stateToActOn.Count == 0)
			{
				Debug.LogWarningFormat("No Data to change. Gameobject: {0}", gameObject.name);
				return;
			}

			// For example, with 3 View entries, index 3 logs a warning and returns with all
			// objects hidden.
			if (_indexChosen >= stateToActOn.Count)
			{
				Debug.LogWarningFormat("Attempted Index is out of range. Attempted Index: {0}. Data List Count: {1}. GameObject: {2}", _indexChosen, stateToActOn.Count, gameObject.name);
				return;
			}

			StateType stateToChange = stateToActOn[_indexChosen];

			// originalScale is overwritten with the uniform state scale, for example (0.167,
			// 0.167, 0.167) for Approach.
			originalScale = new Vector3(amountToScaleObject, amountToScaleObject, amountToScaleObject);

			gameObject.transform.localScale = originalScale;

			foreach (GameObject go in stateToChange.selectedObjects)
			{
				if (go == null) { continue; }
				go.SetActive(true);
			}

			// The lookup mode depends on the first interactable alone: if it has an ID, every
			// requested string is matched against interactableID, otherwise against
			// interactableName.
			bool isGuid = interactables.Count > 0 && string.IsNullOrEmpty(interactables[0].interactableID) == false;
			for (int i = 0; i < _interactablesToEnable.Count; ++i)
			{
				Interactable localInteractable = null;

				if (isGuid)
				{
					localInteractable = interactables.Find((foundInteract) =>
					{
						return foundInteract.interactableID == _interactablesToEnable[i];
					});
				}
				else
				{
					localInteractable = interactables.Find((foundInteract) =>
					{
						return foundInteract.interactableName == _interactablesToEnable[i];
					});
				}				

				// An unknown entry is logged and skipped, so the remaining requested interactables
				// are still enabled.
				if (localInteractable == null)
				{
					Debug.LogWarning("Could not find attempted interactable to change. Attempted Interactable: " + _interactablesToEnable[i]);
					continue;
				}

				localInteractable.SetInteractable(true);
				localInteractable.ResetMaterials();
				localInteractable.ExecuteOnEnableEvents();
				if (localInteractable.materialsToAdd.Count > 0)
				{
					localInteractable.ApplyMaterial();
				}
			}
			
			// The Y angle is 180 plus the offset, so _rotation 30 gives 210 degrees.
			gameObject.transform.localRotation = Quaternion.Euler(0, 180 + _rotation, 0);
		}

		public void ToggleVisData(ChosenStageData _stageVisData)
		{
			// interactableIndexes is passed through as the list of names or IDs to match.
			ToggleVisData(_stageVisData.myState, _stageVisData.chosenIndex, _stageVisData.interactableIndexes, _stageVisData.stateRotation);
		}

		public void DisableAllGameObjectStates()
		{
			foreach (Interactable interact in interactables)
			{
				// Disable events fire only for interactables whose isOn is set; every interactable
				// is then reset and made non-interactable.
				if (interact.isOn)
				{
					interact.ExecuteOnDisableEvents();
				}

				interact.ResetMaterials();
				interact.SetInteractable(false);
			}

			foreach (StateType state in Approach)
			{
				if (state.selectedObjects.Count <= 0) { continue; }
				foreach (GameObject go in state.selectedObjects)
				{
					if (go == null) { continue; }
					go.SetActive(false);
				}
			}

			foreach (StateType state in View)
			{
				if (state.selectedObjects.Count <= 0) { continue; }
				foreach (GameObject go in state.selectedObjects)
				{
					if (go == null) { continue; }
					go.SetActive(false);
				}
			}
		}

	}

	/// <summary>
	/// A named state holds the objects it shows, resolved at runtime from selectedObjectsGUID,
	/// along with related interactable indexes and an FMOD event reference for ambience.
	/// </summary>
	[Serializable]
	public class StateType
	{
		[HideInInspector]
		public bool isOn;

		[HideInInspector]
		public List<GameObject> selectedObjects = new List<GameObject>();

		public List<int> viewableInteractables = new List<int>();

		public List<string> selectedObjectsGUID = new List<string>();

		public string stateName = string.Empty;
		[FMODUnity.EventRefAttribute] 
		public string ambience = string.Empty;

		public StateType()
		{

		}

		/// <summary>
		/// Each list is a new list holding the same elements; isOn is not copied and starts false.
		/// </summary>
		public StateType(StateType _toCopy)
		{
			selectedObjects = new List<GameObject>(_toCopy.selectedObjects);
			viewableInteractables = new List<int>(_toCopy.viewableInteractables);
			selectedObjectsGUID = new List<string>(_toCopy.selectedObjectsGUID);
			stateName = _toCopy.stateName;
			ambience = _toCopy.ambience;
		}

		public void FillListData(GameObject _parent)
		{
			// Clearing first keeps repeated calls from duplicating entries.
			selectedObjects.Clear();

			foreach (string guid in selectedObjectsGUID)
			{
				GameObject foundObject = Wellatec.Ardent.Utils.GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, guid);
				if (foundObject != null)
				{
					selectedObjects.Add(foundObject);
				}
			}
		}

		public void SetObjects(bool _val)
		{
			// With no objects, isOn stays unchanged, so ToggleObjects has no effect.
			if (selectedObjects.Count == 0) { return; }
			isOn = _val;
			// The loop walks backwards so that RemoveAt on a destroyed object, which Unity
			// compares equal to null, does not skip the next element.
			for (int i = selectedObjects.Count - 1; i >= 0; --i)
			{
				if (selectedObjects[i] == null)
				{
					selectedObjects.RemoveAt(i);
					continue;
				}
				selectedObjects[i].SetActive(_val);
			}
		}
		public void ToggleObjects()
		{
			SetObjects(!isOn);
		}
	}
}
