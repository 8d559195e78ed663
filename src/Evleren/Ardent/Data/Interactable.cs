/*
 * Describes one scene object that can be switched on and off, together with the actions, animation
 * events and materials tied to it. FillListData binds this data to a scene. It resolves the object
 * by GUID under a parent, lets each nested entry fill its own data, registers every animation
 * event's actions with the event trigger controller under its function parameter, and writes
 * matching AnimationEvents into the Animator's clips. After that, SetInteractable and
 * ToggleInteractable show or hide the object, and the Execute methods run the actions picked by
 * enable state. ClearActiveActions cancels and disposes those actions.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Wellatec.Ardent.Utils;
using BugsnagUnity;

namespace Evleren.Ardent.Data
{
    [System.Serializable]
    public class Interactable
    {
        /// <summary>
        /// None is the value a freshly created instance starts with.
        /// </summary>
        public enum InteractableEntityType
        {
            None,
            NPC,
            Creature,
            Platform
        }

        /// <summary>
        /// Used by FindInteractable to find the scene object; selectedInteractable stays null until
        /// FillListData resolves it.
        /// </summary>
        public string selectedInteractableGUID = string.Empty;
        [HideInInspector]
        public GameObject selectedInteractable;
        [HideInInspector]
        public string selectedAnimGUID = string.Empty;
        /// <summary>
        /// Holds the wanted state even when no object is bound, since SetInteractable stores it
        /// before its null check.
        /// </summary>
        [HideInInspector]
        public bool isOn = false;
        public string interactableName = string.Empty;

        [Tooltip("If the interactable needs a special tag, allocate it here")]
        public InteractableEntityType interactableEntityType;

        [Tooltip("The Approach State(s) that this Interactable is dependant on")]
        public List<string> approachDependancies = new List<string>();
        [Tooltip("The View State(s) that this Interactable is dependant on")]
        public List<string> viewDependancies = new List<string>();
        [Tooltip("The Interactable(s) that this Interactable is dependant on")]
        public List<string> interactableDependancies = new List<string>();

        public List<EnabledActions> actionsOnEnabledChange = new List<EnabledActions>();
        public List<EventAnimData> animEvents = new List<EventAnimData>();
        public List<MaterialsAdded> materialsToAdd = new List<MaterialsAdded>();
        public List<string> clipsOnInteractable = new List<string>();

        /// <summary>
        /// Copied unchanged by the copy constructor, so a copy carries the same ID as its source.
        /// </summary>
        public string interactableID = string.Empty;

        public Interactable() { }

        /// <summary>
        /// String lists are rebuilt, and nested action, event and material entries go through their
        /// own copy constructors, so the copy can be edited without touching the source.
        /// selectedInteractable and isOn keep their defaults, so a copy needs FillListData before
        /// SetInteractable can show anything.
        /// </summary>
        public Interactable(Interactable _toCopy)
        {
            this.selectedInteractableGUID = _toCopy.selectedInteractableGUID;
            this.interactableName = _toCopy.interactableName;
            this.interactableEntityType = _toCopy.interactableEntityType;
            this.approachDependancies = new List<string>(_toCopy.approachDependancies);
            this.viewDependancies = new List<string>(_toCopy.viewDependancies);
            this.interactableDependancies = new List<string>(_toCopy.interactableDependancies);
            this.selectedAnimGUID = _toCopy.selectedAnimGUID;
            this.clipsOnInteractable = new List<string>(_toCopy.clipsOnInteractable);

            _toCopy.actionsOnEnabledChange.ForEach(data => this.actionsOnEnabledChange.Add(new EnabledActions(data)));
            _toCopy.animEvents.ForEach(data => this.animEvents.Add(new EventAnimData(data)));
            _toCopy.materialsToAdd.ForEach(data => this.materialsToAdd.Add(new MaterialsAdded(data)));

            this.interactableID = _toCopy.interactableID;
        }

        /// <summary>
        /// Order matters. FindInteractable must set selectedInteractable first, because
        /// AddEventsToClips names it in its error report. The nested data is filled before the
        /// action lists are registered and the clips are edited.
        /// </summary>
        public void FillListData(GameObject _parent, EventsTriggerController _eventTriggerController)
        {
            FindInteractable(_parent);
            FillData(_parent);

            AddEventsToHandler(_eventTriggerController);
            AddEventsToClips(_parent);
        }

        /// <summary>
        /// Every triggerable action in both the animation-event and the enable-change lists is
        /// cancelled and disposed, but the entries themselves stay in their lists.
        /// </summary>
        public void ClearActiveActions()
        {
            foreach (EventAnimData eventAnimData in animEvents)
            {
                foreach (TriggerableActions actionOnEvent in eventAnimData.actionsOnEvent)
                {
                    actionOnEvent.CancelActionsAndDispose();
                }
            }

            foreach (EnabledActions enabledData in actionsOnEnabledChange)
            {
                foreach(TriggerableActions actionOnEnabled in enabledData.actionsOnChange)
                {
                    actionOnEnabled.CancelActionsAndDispose();
                }
            }
        }

        /// <summary>
        /// Adds all EventAnimData to the EventsTriggerControllers to be used in Anim Events
        /// </summary>
        private void AddEventsToHandler(EventsTriggerController _eventController)
        {
            foreach (EventAnimData eventAnimData in animEvents)
            {
                // functionParam is both the controller key here and the stringParameter that
                // AddEventsToClips writes into each clip event, so an animation event reaches its
                // actions only through this shared value.
                string uniqueEventID = eventAnimData.functionParam;
                _eventController.RecieveEventToAdd(uniqueEventID, eventAnimData.actionsOnEvent);
            }
        }

        private void FindInteractable(GameObject _parent)
        {
            // If the GUID is not found this returns null, and no receiver is added. The receiver is
            // added only when the object does not already have one, so repeated calls never stack
            // components.
            selectedInteractable = GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, selectedInteractableGUID);

            LocalAnimEventReciever receiver;
            if (selectedInteractable != null && !selectedInteractable.TryGetComponent(out receiver))
            {
                selectedInteractable.AddComponent<LocalAnimEventReciever>();
            }
        }

        private void FillData(GameObject _parent)
        {
            foreach (EnabledActions data in actionsOnEnabledChange)
            {
                data.FillEnabledActionsData(_parent);
            }
            foreach (EventAnimData data in animEvents)
            {
                data.FillEventAnimData(selectedInteractableGUID, _parent);
            }
            foreach (MaterialsAdded data in materialsToAdd)
            {
                data.FillMaterialsData(_parent);
            }
        }

        private void AddEventsToClips(GameObject _parent)
        {
            // Without animation events there is nothing to write into clips, so the Animator
            // lookup is skipped entirely.
            if (animEvents.Count == 0)
                return;

            GameObject animGameObject = GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, selectedAnimGUID);

            // A missing animation object is reported to Bugsnag and ends the method.
            // selectedInteractable may be null here, hence the null-conditional in the message.
            if (animGameObject == null)
            {
                Exception _excp = new Exception($"Interactable failed to find Anim Game Object. " +
                    $"Gameobject: {selectedInteractable?.name}. " +
                    $"Attempted GUID: {selectedAnimGUID}");
                Bugsnag.Notify(_excp);
                return;
            }

            Animator _selectedAnim;
            // An object without an Animator is skipped silently, unlike a missing object, which is
            // reported.
            if (!animGameObject.TryGetComponent(out _selectedAnim))
            {
                return;
            }

            RuntimeAnimatorController _controller = _selectedAnim.runtimeAnimatorController;
            foreach (EventAnimData eventData in this.animEvents)
            {
                //Find the selected Animation Clip
                var _clip = SearchClipsByName(_controller.animationClips, eventData.clipNameKey);

                // Clips are matched by exact name; an event whose clipNameKey names no clip of the
                // controller adds nothing.
                if (_clip == null)//sanity check
                {
                    continue;
                }

                //Check if the clip already contains the event
                bool _containsEvent = false;
                // An event with the same string parameter counts as already present, so repeated
                // FillListData calls add no duplicate events to a clip.
                foreach (AnimationEvent _evt in _clip.events)
                {
                    if (_evt.stringParameter == eventData.functionParam)
                    {
                        _containsEvent = true;
                        break;
                    }
                }

                //If it the event doesn't already exist, then create it and add it to the clip
                if (!_containsEvent)
                {
                    AnimationEvent evt = new AnimationEvent();
                    // Through Unity's AnimationEvent mechanism, the clip calls a method of this
                    // name on the Animator's GameObject, passing functionParam as its string
                    // argument.
                    evt.functionName = "AnimationEventTriggered";
                    // AnimationEvent.time is measured in seconds from the clip's start, so
                    // triggerTime must be given in seconds.
                    evt.time = eventData.triggerTime;
                    evt.stringParameter = eventData.functionParam;
                    _clip.AddEvent(evt);
                }
            }

            // Rebinds the Animator once, after all clip edits are done.
            _selectedAnim.Rebind();
        }

        /// <summary>
        /// Resets all of the materials of the Items Materials List
        /// </summary>
        public void ResetMaterials()
{
            // Each entry resets itself, in the order of materialsToAdd.
            foreach (MaterialsAdded _material in materialsToAdd)
            {
                _material.ResetMaterials();
            }
        }

        /// <summary>
        /// Sets all of the materials of the Items Materials List
        /// </summary>
        public void ApplyMaterial()
        {
            foreach (MaterialsAdded _material in materialsToAdd)
            {
                _material.ApplyMaterials();
            }
        }

        public void ExecuteOnEnableEvents()
        {
            foreach (EnabledActions action in actionsOnEnabledChange)
            {
                // Only entries marked OnEnable run here.
                if (action.enableChangeState == EnabledActions.EnabledChanged.OnEnable)
                {
                    // The actions run in their list order.
                    action.actionsOnChange.ForEach(triggerableAction => triggerableAction.Execute());
                }
            }
        }

        public void ExecuteOnDisableEvents()
        {
            foreach (EnabledActions action in actionsOnEnabledChange)
            {
                // The mirror of ExecuteOnEnableEvents: only entries marked OnDisable run here, and
                // an entry runs in at most one of the two methods.
                if (action.enableChangeState == EnabledActions.EnabledChanged.OnDisable)
                {
                    action.actionsOnChange.ForEach(triggerableAction => triggerableAction.Execute());
                }
            }
        }

        /// <summary>
        /// Searches through an inputted AnimationClip[] and returns the selected AnimationClip via its clip name. If there is
        /// no match, returns null
        /// </summary>
        private AnimationClip SearchClipsByName(AnimationClip[] _clips, string _clipName)
        {
            // Linear scan with an exact, case-sensitive name match; if two clips share a name, the
            // earlier one in the array wins.
            foreach (AnimationClip _clip in _clips)
            {
                if (_clip.name == _clipName)
                    return _clip;
            }

            return null;
        }

        public void SetInteractable(bool _val)
        {
            // The state is stored before the null check. FillListData does not apply it later;
            // only the next SetInteractable call does.
            isOn = _val;

            if (selectedInteractable != null)
            {
                selectedInteractable.SetActive(isOn);
            }
        }

        public void ToggleInteractable()
        {
            // Flips the stored isOn rather than the object's current active state, so the result
            // follows isOn even if the object was changed elsewhere.
            SetInteractable(!isOn);
        }
    }
}
