/*
 * Holds one serializable scene action: toggling objects, playing or stopping an animator or
 * particle system, or starting, updating or stopping FMOD Studio emitters. Targets are stored as
 * GUIDs. FillActionsData resolves those GUIDs under a parent into live references and creates a
 * fresh cancellation source. Execute then waits an optional delay and applies the action to those
 * references. CancelActionsAndDispose aborts a pending delay. The copy constructor copies settings
 * and GUIDs but not resolved references, so a copy must be filled before it is executed.
 */
using Evleren.Ardent.Data;
using Evleren.Core.FirebaseFriends;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using System.Threading;
using FMODUnity;
using Firebase.Storage;
using Firebase;



[Serializable]
public class TriggerableActions
{
    // ~~ PUBLIC MEMBERS ~~

    [Tooltip("The display name for this action. OPTIONAL")]
    public string actionDisplayName;
    /// <summary>
    /// Selects which fields FillActionsData resolves and which branch Execute runs. NONE resolves
    /// nothing, and Execute then only waits out the delay.
    /// </summary>
    public ActionTypes actionType;

    public enum ActionTypes { NONE, GameObjectSetActive, PlayAnimation, StopAnimation, PlayParticleEffect, StopParticleEffect, StartSound, UpdateAudioParam, StopSound };
    /// <summary>
    /// Rebuilt by FillActionsData from gameObjectsToSetActiveGUID. GUIDs that are not found are
    /// left out.
    /// </summary>
    public List<GameObject> gameObjectsToSetActive = new List<GameObject>();

    [Tooltip("Set the given objects enabled status to this value")]
    public bool setActiveValue;

    public Animator animatorToPlayAnim;
    public string animatorGameObjectGUID;
    public string animClipToPlay;
    public float animClipSpeed = 1.0f;

    [Tooltip("Adds a delay before executing the action. Value is in seconds.")]
    public float actionTriggerOffset;
    [Tooltip("Add a random time before executing the action. Stacks with TriggerOffset")]
    public float actionTriggerRandomMin;
    [Tooltip("Add a random time before executing the action. Stacks with TriggerOffset")]
    public float actionTriggerRandomMax;

    public ParticleSystem particleToPlay;
    public string particleGameObjectGUID;

    [EventRef] public string audioEventPath;
    public string audioEventName;
    /// <summary>
    /// GUIDs of objects carrying StudioEventEmitter components. They are resolved into
    /// emitterReferences, which can end up shorter than this list.
    /// </summary>
    public List<string> emitterGameObjectGUIDs = new List<string>();
    
    public List<StudioEventEmitter> emitterReferences = new List<StudioEventEmitter>();

    /// <summary>
    /// Parameter values pushed to emitters by UpdateEmitterParams.
    /// </summary>
    public List<ArdentInteractableAudioParameter> interactableParams = new List<ArdentInteractableAudioParameter>();
    
    public List<string> gameObjectsToSetActiveGUID = new List<string>();
    
    /// <summary>
    /// The pending delay in Execute. It is cleared once the delay finishes or when no delay is
    /// needed.
    /// </summary>
    private Task m_delayTask;
    private CancellationTokenSource m_cancelSource;
    /// <summary>
    /// Copied from m_cancelSource in FillActionsData. Execute's delay observes it.
    /// </summary>
    private CancellationToken m_cancelToken;

    public TriggerableActions() { }
    /// <summary>
    /// Creates new GUID lists and copies each audio parameter through its own copy constructor, so
    /// edits to the copy's lists do not reach the source object. Resolved references and
    /// audioEventName are not copied.
    /// </summary>
    public TriggerableActions(TriggerableActions _copiedData)
    {
        this.actionDisplayName = _copiedData.actionDisplayName;
        this.actionType = _copiedData.actionType;
        this.gameObjectsToSetActiveGUID = new List<string>(_copiedData.gameObjectsToSetActiveGUID);
        this.setActiveValue = _copiedData.setActiveValue;
        this.animatorGameObjectGUID = _copiedData.animatorGameObjectGUID;
        this.animClipToPlay = _copiedData.animClipToPlay;
        this.animClipSpeed = _copiedData.animClipSpeed;
        this.actionTriggerOffset = _copiedData.actionTriggerOffset;
        this.actionTriggerRandomMin = _copiedData.actionTriggerRandomMin;
        this.actionTriggerRandomMax = _copiedData.actionTriggerRandomMax;
        this.particleGameObjectGUID = _copiedData.particleGameObjectGUID;
        this.audioEventPath = _copiedData.audioEventPath;
        this.emitterGameObjectGUIDs = new List<string>(_copiedData.emitterGameObjectGUIDs);

       // Appends to the field's initialized empty list, preserving source order.
       _copiedData.interactableParams.ForEach(data =>
            {
                this.interactableParams.Add(new ArdentInteractableAudioParameter(data));
            }
        );

    }

    /// <summary>
    /// Must run before Execute or CancelActionsAndDispose; it creates the cancellation source both
    /// depend on, and a second call first cancels and disposes the old one.
    /// </summary>
    public void FillActionsData(GameObject _parent)
    {
        m_cancelSource?.Cancel();
        m_cancelSource?.Dispose();
        m_cancelSource = new CancellationTokenSource();
        m_cancelToken = m_cancelSource.Token;

        switch (this.actionType)
        {
            case ActionTypes.GameObjectSetActive:
                // Cleared first so that filling again does not duplicate targets.
                gameObjectsToSetActive.Clear();
                foreach (var guid in gameObjectsToSetActiveGUID)
                {
                    GameObject go = Wellatec.Ardent.Utils.GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, guid);
                    if (go != null)
                    {
                        gameObjectsToSetActive.Add(go);
                    }

                }
                break;

            case ActionTypes.PlayAnimation:
            case ActionTypes.StopAnimation:
                if (String.IsNullOrEmpty(animatorGameObjectGUID))
                {
                    // With no GUID, animatorToPlayAnim keeps whatever it already held. The same
                    // holds when the GUID does not resolve to an object.
                    break;
                }
                GameObject animGo = Wellatec.Ardent.Utils.GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, animatorGameObjectGUID);
                if (animGo != null)
                {
                    animatorToPlayAnim = animGo.GetComponent<Animator>();
                }
                break;

            case ActionTypes.PlayParticleEffect:
            case ActionTypes.StopParticleEffect:
                // With no GUID, particleToPlay keeps whatever it already held. The same holds when
                // the GUID does not resolve to an object.
                if (String.IsNullOrEmpty(particleGameObjectGUID))
                {
                    break;
                }
                GameObject psGo = Wellatec.Ardent.Utils.GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, particleGameObjectGUID);
                if (psGo != null)
                {
                    particleToPlay = psGo.GetComponent<ParticleSystem>();
                }
                break;

            case ActionTypes.StartSound:
            case ActionTypes.UpdateAudioParam:
            case ActionTypes.StopSound:
                emitterReferences.Clear();
                foreach (var guid in emitterGameObjectGUIDs)
                {

                    // Empty GUIDs are skipped silently. An object without an emitter only logs an
                    // error and is left out.
                    if (!String.IsNullOrEmpty(guid))
                    {
                        GameObject emitterGo = Wellatec.Ardent.Utils.GameObjectGUIDUtils.FindGameObjectFromGUID(_parent.transform, guid);
                        if (emitterGo != null)
                        {
                            if (emitterGo.TryGetComponent<StudioEventEmitter>(out StudioEventEmitter emitterComponent))
                            {
                                emitterReferences.Add(emitterComponent);
                            }
                            else
                            {
                                Debug.LogError("Couldn't find Studio Emitter Component on given gameobject. Emitter GUID: " + guid);
                            }
                        }
                    }
                }

                break;
        }
    }



    /// <summary>
    /// Because the method is async void, callers cannot await it or catch its exceptions. It
    /// returns at the first await, and the action runs after the delay.
    /// </summary>
    public async void Execute()
    {
        // Total delay is the offset plus a random value between the two limits, in milliseconds,
        // truncated toward zero. Example: 0.5 + 0.3 = 0.8 s gives 800. A result of zero or less
        // runs the action immediately.
        int delayTime = (int)((actionTriggerOffset + UnityEngine.Random.Range(actionTriggerRandomMin, actionTriggerRandomMax)) * 1000);
        if (delayTime > 0)
        {
            try
            {
                // Cancelling the source, through CancelActionsAndDispose or a new FillActionsData
                // call, ends this wait with OperationCanceledException. The action is then
                // skipped.
                m_delayTask = Task.Delay(delayTime, m_cancelToken);
                await m_delayTask;
            }
            catch (OperationCanceledException oce)
            {
                Debug.LogWarning("Object was cleaned up while trying to execute action: " + oce.Message);
                return;
            }
        }
        m_delayTask = null;

        switch (this.actionType)
        {
            case ActionTypes.GameObjectSetActive:

                foreach (GameObject go in gameObjectsToSetActive)
                {
                    go.SetActive(setActiveValue);
                }

                break;

            case ActionTypes.PlayAnimation:

                // Clears the animator's root position before the clip starts.
                animatorToPlayAnim.rootPosition = Vector3.zero;
                Debug.Log("Anim String: " + animClipToPlay);

                animatorToPlayAnim.Play(animClipToPlay);
                animatorToPlayAnim.speed = animClipSpeed;

                break;


            case ActionTypes.StopAnimation:
                animatorToPlayAnim.rootPosition = Vector3.zero;
                // Freezes the animator at its current frame by setting its speed to zero, rather
                // than resetting its state.
                animatorToPlayAnim.speed = 0;
                break;

            case ActionTypes.PlayParticleEffect:
                particleToPlay.Play();
                break;

            case ActionTypes.StopParticleEffect:
                particleToPlay.Stop();
                break;

            case ActionTypes.StartSound:
                
                foreach(var emitter in emitterReferences)
                {
                    // An emitter switches event and receives its parameters only when its event
                    // differs. Each emitter is played either way.
                    if (emitter.Event != this.audioEventPath)
                    {
                        emitter.ChangeEvent(this.audioEventPath);
                        UpdateEmitterParams(emitter);
                    }

                    emitter.Play();
                }

                break;

            case ActionTypes.UpdateAudioParam:

                foreach (var emitter in emitterReferences)
                {
                    // Each emitter is checked against audioEventPath inside UpdateEmitterParams.
                    UpdateEmitterParams(emitter);
                }

                break;

            case ActionTypes.StopSound:
                foreach (var emitter in emitterReferences)
                {
                    emitter.Stop();
                }
                break;
        }
    }

    public void CancelActionsAndDispose()
    {
        // Needs the source created by FillActionsData. Cancelling it makes a waiting Execute
        // return without acting.
        m_cancelSource.Cancel();
        m_cancelSource.Dispose();
        m_cancelSource = null;
    }

    private void UpdateEmitterParams(StudioEventEmitter _emitter)
    {
        foreach (ArdentInteractableAudioParameter param in this.interactableParams)
        {

            // Checked on each pass, so the first mismatch logs an error and stops. With no
            // parameters, nothing is checked or set.
            if (_emitter.Event != this.audioEventPath)
            {
                Debug.LogError("Update Audio Param tried to update an event it didn't belong to. Existing Event: " + _emitter.Event + ". Current Event: " + audioEventPath + ". Make sure your action is set up properly");
                return;
            }
            _emitter.SetParameter(param.eventParameter, param.paramValue);
        }
    }
}
