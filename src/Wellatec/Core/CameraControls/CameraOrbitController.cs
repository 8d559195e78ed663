using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

namespace Wellatec.Core.CameraControls
{
    /// <summary>
    /// Sits on a RawImage so the pointer enter and exit events define the area where mouse input
    /// drives the camera.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class CameraOrbitController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
		#region Constant Fields
		private const float AnimationDurationSeconds = 0.3f;
		/// <summary>
		/// PlayerPrefs keys. Speeds are stored as strings and invert flags as "True" or "False", so
		/// reads and writes must keep these formats.
		/// </summary>
		private const string InvertXOrbitAxisKey = "PPInvertXAxis";
		private const string InvertYOrbitAxisKey = "PPInvertYAxis";
		private const string OrbitSpeedKey = "PPOrbitSpeed";
		private const string PanSpeedKey = "PPPanSpeed";
		private const float CameraAutoZoomBuffer = 0.2f;
		#endregion

		#region Serialized Fields
		[Header("Scene Dependencies")]
		[SerializeField, Tooltip("The Orbit Camera object in the scene")]
		private Camera m_orbitCamera;
		[SerializeField, Tooltip("The Transform of the anchor rotating around the Y Axis in the scene")]
		private Transform m_yAxisAnchorTransform;
		[SerializeField, Tooltip("The Transform of the anchor rotating around the X Axis in the scene")]
		private Transform m_xAxisAnchorTransform;

		[Header("Camera Parameters")]
		[SerializeField, Tooltip("Represents the speed that the camera's directional rotation will be multiplied by when orbiting.")]
		private float m_mouseOrbitAcceleration = 100.0f;
		[SerializeField, Tooltip("Represents the speed that the camera's directional movement will by multiplied by when panning.")]
		private float m_mousePanningAcceleration = 100.0f;
		[SerializeField, Tooltip("Represents the speed that the camera's zoom will be multiplied by when zooming.")]
		private float m_mouseScrollAcceleration = 10.0f;
		[SerializeField]
		private bool m_invertXOrbit = false;
		[SerializeField]
		private bool m_invertYOrbit = false;

		[SerializeField, Tooltip("The minimum angle from the horizon where the camera will not rotate beyond.")]
		private float m_xAxisMinimumAngleClampDegrees = 0.0f;
		[Header("Parameter Clamps")]
		[SerializeField, Tooltip("The maximum angle from the horizon where the camera will not rotate beyond.")]
		private float m_xAxisMaximumAngleClampDegrees = 80.0f;
		[SerializeField, Tooltip("The Orbit Camera's minimum Field of View.")]
		private float m_FOVMinimumClampDegrees = 25.0f;
		[SerializeField, Tooltip("The Orbit Camera's maximum Field of View.")]
		private float m_FOVMaximumClampDegrees = 75.0f;

		[Header("Options Menu Elements")]
		[SerializeField]
		private Slider m_panningSpeedSlider;
		[SerializeField]
		private Slider m_orbitSpeedSlider;
		[SerializeField]
		private Toggle m_invertXOrbitToggle;
		[SerializeField]
		private Toggle m_invertYOrbitToggle;
		#endregion

		#region Private Members
		private bool m_isMouseButtonHeld;
		private bool m_isControllerInteractable;
		#endregion

		#region Unity Callbacks
		private void Start()
		{
			// Checking for Mouse Input in a non PC or Mac Standalone output will throw Legacy-Mode warnings in the console
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				Debug.LogWarning("AssetViewerCameraController: The Asset Viewer Camera Controller is active while targeting an iOS or Android build. This camera controller is designed for mouse ONLY and will not work in a build.");

			if (m_orbitCamera == null)
				throw new System.Exception("CameraOrbitController: The Orbit Camera object is null!");

			if (m_yAxisAnchorTransform == null)
				throw new System.Exception("CameraOrbitController: The m_yAxisAnchorTransform object is null!");

			if (m_xAxisAnchorTransform == null)
				throw new System.Exception("CameraOrbitController: The m_xAxisAnchorTransform object is null!");

			if (EventSystem.current == null)
				throw new System.Exception("CameraOrbitController: Cannot find an EventSystem!");

			// Initializing the PanningSpeed parameters to the values in the inspector
			if (m_panningSpeedSlider != null)
			{
				// Initializing the slider speeds. They range from 1x to 5x the mouse acceleration
				m_panningSpeedSlider.maxValue = m_mousePanningAcceleration * 5.0f;
				m_panningSpeedSlider.minValue = m_mousePanningAcceleration * 1.0f;

				// Set the player's pan speed setting
				if (PlayerPrefs.HasKey(PanSpeedKey))
					m_mousePanningAcceleration = float.Parse(PlayerPrefs.GetString(PanSpeedKey));
				m_panningSpeedSlider.value = m_mousePanningAcceleration;

				// Add a listener to save any player changes to the slider
				m_panningSpeedSlider.onValueChanged.AddListener((float speed) => 
				{
					// Reads slider.value rather than the callback argument. Both are the same
					// value passed to the listener.
					m_mousePanningAcceleration = m_panningSpeedSlider.value;
					PlayerPrefs.SetString(PanSpeedKey, speed.ToString());
				});
			}

			// Check if the _orbitSpeed is valid, if not, set the slider to the value in the inspector
			if (m_orbitSpeedSlider != null)
			{
				m_orbitSpeedSlider.maxValue = m_mouseOrbitAcceleration * 5.0f;
				m_orbitSpeedSlider.minValue = m_mouseOrbitAcceleration * 1.0f;

				// Set the player's orbit speed setting
				if (PlayerPrefs.HasKey(OrbitSpeedKey))
					m_mouseOrbitAcceleration = float.Parse(PlayerPrefs.GetString(OrbitSpeedKey));
				m_orbitSpeedSlider.value = m_mouseOrbitAcceleration;

				// Add a listener to save any player changes to the slider
				m_orbitSpeedSlider.onValueChanged.AddListener((float speed) =>
				{
					m_mouseOrbitAcceleration = m_orbitSpeedSlider.value;
					PlayerPrefs.SetString(OrbitSpeedKey, speed.ToString());
				});
			}

			// Initializing the Invert Axis Toggles
			if (m_invertXOrbitToggle != null)
			{
				// Check the Player's X Invert Axis key
				if(PlayerPrefs.HasKey(InvertXOrbitAxisKey))
					m_invertXOrbit = PlayerPrefs.GetString(InvertXOrbitAxisKey) == "True";
				m_invertXOrbitToggle.SetValue(m_invertXOrbit);

				// Add a listener to save any player changes to the toggle
				m_invertXOrbitToggle.onValueChanged.AddListener((bool invert) => 
				{
					m_invertXOrbit = invert;
					PlayerPrefs.SetString(InvertXOrbitAxisKey, invert ? "True" : "False");
				});
			}

			if (m_invertYOrbitToggle != null)
			{
				// Check the Player's Y Invert Axis key
				if (PlayerPrefs.HasKey(InvertYOrbitAxisKey))
					m_invertYOrbit = PlayerPrefs.GetString(InvertYOrbitAxisKey) == "True";
				m_invertYOrbitToggle.SetValue(m_invertYOrbit);

				// Add a listener to save any player changes to the toggle
				m_invertYOrbitToggle.onValueChanged.AddListener((bool invert) =>
				{
					m_invertYOrbit = invert;
					PlayerPrefs.SetString(InvertYOrbitAxisKey, invert ? "True" : "False");
				});
			}

		}

		/// <summary>
		/// Runs in LateUpdate so camera changes apply after other Update logic has moved things
		/// this frame.
		/// </summary>
		private void LateUpdate()
		{
			// When the mouse is scrolling, zoom in or out
			if (m_isControllerInteractable &&  Input.GetAxis("Mouse ScrollWheel") != 0.0f)
			{
				Zoom();
			}

			// The Primary Button triggers Orbit
			if(Input.GetMouseButton(0))
			{
				// If the Orbit button is clicked directly, GetMouseButton(0) will return true
				if(m_isControllerInteractable || m_isMouseButtonHeld)
				{
					m_isMouseButtonHeld = true;
					Orbit();
				}
				
			}
			// The Secondary Button triggers Panning
			else if(Input.GetMouseButton(1))
			{
				// If the Panning button is clicked directly, GetMouseButton(1) will return true
				if (m_isControllerInteractable || m_isMouseButtonHeld)
				{
					m_isMouseButtonHeld = true;
					Pan();
				}
			}
			// If it's neither, set to false to stop any crossover with the other button
			// This resets to false on the up action
			else if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
			{
				m_isMouseButtonHeld = false;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Alters the FOV of the camera based on the mouse scroll wheel by the m_mouseScrollAcceleration parameter.
		/// x - newFOV = Inverse of ScrollWheel Value multiplied by m_mouseScrollAcceleration and deltaTime + Current FOV
		/// y - newFOV will not exceed the FOV Min and Max Clamp.
		/// </summary>
		private void Zoom()
		{
			// Scrolling up gives a positive axis value, which lowers the FOV and zooms in.
			// Clamping to the FOV range keeps the Pan scale formula within 0.1 to 1.1.
			m_orbitCamera.fieldOfView = Mathf.Clamp(
				m_orbitCamera.fieldOfView + (-Input.GetAxis("Mouse ScrollWheel") * m_mouseScrollAcceleration * Time.deltaTime)
				, m_FOVMinimumClampDegrees, m_FOVMaximumClampDegrees);
		}

		/// <summary>
		/// Orbit rotates the camera around the X and Y axis based on the Mouse X and Y axis
		/// multiplied by m_mouseOrbitAcceleration on the x axis only (so the camera stays level. (Roll Invariant))
		/// </summary>
		private void Orbit()
		{
			// Pitch is clamped on the euler x value, which Unity reports as 0 to 360. A pitch below
			// the horizon is read back as negative, so it is not clamped to the maximum.
			float pitch = m_xAxisAnchorTransform.rotation.eulerAngles.x;
			if (pitch > 180.0f)
				pitch -= 360.0f;
			m_xAxisAnchorTransform.eulerAngles = new Vector3(
				Mathf.Clamp(pitch 
				+ (Input.GetAxis("Mouse Y") * m_mouseOrbitAcceleration * Time.deltaTime * (m_invertYOrbit ? 1 : -1)), m_xAxisMinimumAngleClampDegrees, m_xAxisMaximumAngleClampDegrees),
				m_xAxisAnchorTransform.rotation.eulerAngles.y,
				m_xAxisAnchorTransform.rotation.eulerAngles.z);

			// Yaw is applied as a relative rotation on a separate anchor, so pitch and yaw never
			// combine into roll.
			m_yAxisAnchorTransform.Rotate(new Vector3(0.0f,
													  -(Input.GetAxis("Mouse X") 
													  * m_mouseOrbitAcceleration 
													  * Time.deltaTime) * (m_invertXOrbit ? 1 : -1),
												      0.0f));
		}

		/// <summary>
		/// Pans the camera from side to side and up to down multiplied by the mouse X and Y Axis respectively.
		/// The control is based on a local Y offset.
		/// </summary>
		private void Pan()
		{
			// # This calculation makes panning control feel more natural on far away objects (Larger FOV) vs close objects (Smaller FOV)
			float positionAdjustedPanningSpeed = ((m_orbitCamera.fieldOfView - m_FOVMinimumClampDegrees) / (m_FOVMaximumClampDegrees - m_FOVMinimumClampDegrees)) + 0.1f;

			// # The pan movement is calculated based on the mouse moving in the X and Y Axis and the panning acceleration parameters and the scene position offset
			float lateralMovement = -(Input.GetAxis("Mouse X") * (positionAdjustedPanningSpeed * m_mousePanningAcceleration) * Time.deltaTime);
			float verticalMovement = -(Input.GetAxis("Mouse Y") * (positionAdjustedPanningSpeed * m_mousePanningAcceleration) * Time.deltaTime);

			// # Unity applies local rotation by matrix multiplication. Since the camera is rotated by 90 degrees the coordinate systems are offset.
			// # The right/left of the camera perspective is the forward/backward of the world coordinate system
			// # The up/down of the camera perspective is the right/left of the world coordinate system
			// # Apply the recalculated forward and right motion based on the frame view.
			m_yAxisAnchorTransform.Translate(Vector3.right * lateralMovement, Space.Self);
			m_yAxisAnchorTransform.Translate(Vector3.forward * verticalMovement, Space.Self);
		}
		#endregion

		#region Coroutines
		/// <summary>
		/// Moves the given transform and eases the FOV together. startPosition is read from the
		/// y-axis anchor, so the caller is expected to pass that anchor. The final position and FOV
		/// are snapped.
		/// </summary>
		private IEnumerator AnimateCameraTransition(Transform _transformToAnimate,float _newFOV,Vector3 _endPosition,float _durationSeconds)
		{
			float startTimeSeconds = Time.timeSinceLevelLoad;
			float endTimeSeconds = Time.timeSinceLevelLoad + _durationSeconds;

			Vector3 startPosition = m_yAxisAnchorTransform.position;
			float startFOV = m_orbitCamera.fieldOfView;

			while (Time.timeSinceLevelLoad < endTimeSeconds)
			{
				// Progress runs from 0 to just under 1. A zero duration skips the loop and jumps
				// straight to the end position.
				float currentCompletionPercent = (Time.timeSinceLevelLoad - startTimeSeconds) / (endTimeSeconds - startTimeSeconds);
				float smoothedCompletionPercent = EaseInOutSine(currentCompletionPercent);

				_transformToAnimate.position = Vector3.Lerp(startPosition, _endPosition, smoothedCompletionPercent);
				m_orbitCamera.fieldOfView = Mathf.Lerp(startFOV, _newFOV, smoothedCompletionPercent);

				yield return null;
			}

			_transformToAnimate.position = _endPosition;
			m_orbitCamera.fieldOfView = _newFOV;
		}

		private float EaseInOutSine(float _completionPercent)
		{
			// Maps 0 to 0, 0.5 to 0.5 and 1 to 1, starting and ending slowly.
			return 0.5f * Mathf.Sin(Mathf.PI * (_completionPercent - 0.5f)) + 0.5f;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Helper method that checks all child objects of a given gameObject and returns the entire bounds of them as a single Bounds struct
		/// </summary>
		/// <param name="_model">A GameObject with child GameObject Collider components that you want the bounds of</param>
		/// <returns></returns>
		private Bounds GetChildColliderBounds(GameObject _model)
		{
			// Bounds are built from colliders only. Renderers without colliders do not count, and
			// a model with no colliders throws.
			if (_model == null)
				throw new System.Exception("CameraOrbitController The provided model GameObject is null!");

			Collider[] colliders = _model.GetComponentsInChildren<Collider>();
			if (colliders.Length > 0)
			{
				// Starts from the first collider's bounds instead of a default Bounds, so the box
				// does not wrongly include the world origin.
				Bounds bounds = colliders[0].bounds;
				for (int i = 1; i < colliders.Length; i++)
				{
					bounds.Encapsulate(colliders[i].bounds);
				}
				return bounds;
			}
			else
				throw new System.Exception("CameraOrbitController: The provided GameObject " + _model.name + " does not have any attached Colliders!");
		}

		/// <summary>
		/// Zooms the camera to match the provided GameObject. 
		/// This is accomplished by finding the farthest axis of the provided model and setting the camera FOV based on the distance
		/// of the camera from the (closest point of the) model. The motion is animated over time.
		/// </summary>
		/// <param name="_model">The GameObject to zoom the camera to.</param>
		/// <returns></returns>
		public IEnumerator CameraZoomToFitGameObject(GameObject _model)
		{
			Bounds modelBounds = GetChildColliderBounds(_model);
			
			// # Calculates the distance of the camera to the front of the model's bounding box
			float distanceFromObject = Vector3.Distance(m_orbitCamera.transform.position, m_yAxisAnchorTransform.position) - (modelBounds.extents.z);
			float widestModelBound = modelBounds.size.y >= modelBounds.size.x ? modelBounds.size.y : modelBounds.size.x;

			// # newFOV = 2 * arctan( widest axis length(adjusted for buffer) * 0.5 / distance from front of bounding box to the camera) (in degrees)
			float newFOV = 2.0f * Mathf.Atan(widestModelBound * 0.5f * (1.0f + CameraAutoZoomBuffer) / distanceFromObject) * Mathf.Rad2Deg;
			newFOV = Mathf.Clamp(newFOV, m_FOVMinimumClampDegrees, m_FOVMaximumClampDegrees);

			// A short windup is desegrably to let the 3D Model Loader finish in case the caller is trying to zoom to the model immediately after loading. 
			// Without this RaycastShadow, LightProbes, ReflectionProbes will not be drawn.
			yield return new WaitForFixedUpdate();

			// Started as a separate coroutine, so the caller's coroutine finishes before the
			// animation does.
			StartCoroutine(AnimateCameraTransition(m_yAxisAnchorTransform, newFOV, _model.transform.position, AnimationDurationSeconds));
		}

		/// <summary>
		/// Marks the pointer as over the image. Only while this holds can scrolling zoom and clicks
		/// start a drag.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			m_isControllerInteractable = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			m_isControllerInteractable = false;
		}
		#endregion
	}
}
