/*
 * Camera component that keeps the Camera reference and a flag saying whether focusing is allowed.
 * It also holds state for switching between auto and macro focus, based on touches inside the
 * centre of the screen. When Vuforia pauses or starts, it unloads unused assets and forces a
 * garbage collection.
 */
using Evleren.Core.FirebaseFriends;
using Vuforia;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using Evleren.Core.Utils;
using AssetBundles;
using System;
using Wellatec.Core.Utils;

namespace Evleren.Core
{
    public class CameraManager : MonoBehaviour
    {
        /// <summary>
        /// Changed only through SetCanFocus, which also logs the new value.
        /// </summary>
        public bool canFocus { get; private set; } = true;
        [Tooltip("The percent of the screen that can't be used for focus")]
        public float screenEdgeOffset = 0.1f;
        public Camera arCamera { get; private set; }

        private bool m_updatedAutoFocus = false;
        private bool m_updatedMacroFocus = false;

        void OnDestroy()
        {
        }

        void Awake()
        {
            arCamera = GetComponent<Camera>();
        }

        private void Start()
        {
        }

        private void OnEnable()
        {
        }

        public void SetCanFocus(bool _val)
        {
            Debug.Log("Camera Focus Set to: " + _val);
            this.canFocus = _val;
        }

        public void ToggleFocus()
        {
            this.SetCanFocus(!this.canFocus);
        }

        /// <summary>
        /// Stores the opposite of the given value, for callers whose flag means "block focus".
        /// </summary>
        public void InvertedSetCanFocus(bool _val)
        {
            this.SetCanFocus(!_val);
        }

        // OnVuforiaPaused event, so the app won't appear "blank" after putting it into background and return
        // c.f. https://developer.vuforia.com/library/unity-extension/device-configuration/troubleshooting
        void OnVuforiaPaused(bool paused)
        {
            // Memory is freed only when pausing, not when resuming.
            if (paused)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }

        void OnVuforiaStarted()
        {
            Debug.Log("Vuforia has Started in CameraManager");
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        void CheckTouches()
        {
            // A touch inside the centre switches to macro once, and while touches continue nothing
            // changes. When all touches end, the state goes back to auto. A touch near an edge
            // leaves both flags unchanged.
            if (Input.touches.Length > 0 && !m_updatedMacroFocus)
            {
                if (!IsTouchInCenter())
                    return;

                this.m_updatedAutoFocus = false;
                this.m_updatedMacroFocus = true;
            }
            else if (!m_updatedAutoFocus && Input.touches.Length == 0)
            {
                this.m_updatedAutoFocus = true;
                this.m_updatedMacroFocus = false;
            }
        }

        bool IsTouchInCenter()
        {
            // Only the first touch is tested.
            Vector2 _touchPos = Input.touches[0].position;

            // With the default 0.1 on a 1000 by 2000 screen, x must lie from 100 to 900 and y from
            // 200 to 1800, with the bounds included.
            float _xOffset = Screen.width * this.screenEdgeOffset;
            float _yOffset = Screen.height * this.screenEdgeOffset;

            // x = horizontal; cannot be less than the left offset and greater than the right offset
            if (_touchPos.x < _xOffset || _touchPos.x > Screen.width - _xOffset)
                return false;

            // y = vertical; cannot be less than the bottom offset and greater than the top offset
            if (_touchPos.y < _yOffset || _touchPos.y > Screen.height - _yOffset)
                return false;

            return true;
        }
    }
}
