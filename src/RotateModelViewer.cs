using Evleren.Ardent.Data;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/* Desc: Used to view objects from the asset/element viewer 
 * that can be rotated inside of the viewer canvas.
 * Also used for the 3D model viewer in Player for Augmented Reality.
 */
public class RotateModelViewer : MonoBehaviour
{
    /// <summary>
    /// Slider range in degrees; defaultFOV lies outside it and is kept only when the model has no
    /// colliders.
    /// </summary>
    private const int MaximumFOV = 50;
    private const int MinimumFOV = 5;

    [Header("Scene References")]
    public GameObject           objectToMove;
	public GameObject           cameraRotateObject;
    public Camera               modelViewCam;
	public CameraZoom           camZoom;
    public Slider               zoomSlider;

    /// <summary>
    /// The movement speed to be applied to the camera by the y-axis movement component.
    /// </summary>
    [SerializeField]
    [Tooltip("The movement speed to be applied to the camera by the y-axis movement component.")]
    private float m_movementSpeed = 0.1f;
    [Header("Y-Axis Movement Parameters")]
    [SerializeField]
    private YAxisCameraMovement m_yAxisCamMovement;
    public float maxYRotation;
    public float minYRotation;

    public OnHover onHoverReference;

    private Texture2D m_screenTexture;
    private Vector3 m_startCameraPos;
    private Quaternion m_startCameraRot;
    private ViewStateSelector m_data;
    private bool m_isHovered;
    private bool m_mouseDown = false;

    /* Required for first-frame input detection for touch screens so mouse inputs with an offset are detected. */
    private bool m_firstPress = false;    

    /* Required for multi-touch */
    private Vector2 m_startFramePos;
    private Vector2 m_currentFramePos;
    private Vector2 m_oldRotValue;


    [Header("Rotation Parameters")]
    public float rotSpeed = 30.0f;
    public float cutoff = 10.0f;
    public float defaultFOV = 60.0f;

    private DeviceOrientation m_orientation = DeviceOrientation.Portrait;

    private EventTrigger m_eventTrigger;

    /// <summary>
    /// Prepare RotateModelViewer for use within Asset Viewer.
    /// </summary>
    public void SetupForAssetViewer()
    {
        //FIELD OF VIEW 
        zoomSlider.minValue = MinimumFOV;
        zoomSlider.maxValue = MaximumFOV;

        zoomSlider.onValueChanged.AddListener((_value) =>
        {
            modelViewCam.fieldOfView = _value;
        });

        //set up camera position for use with ResetCam buttons
        m_startCameraPos = cameraRotateObject.transform.localPosition;
        // Reset starts the camera at the lowest allowed pitch.
        m_startCameraRot = Quaternion.Euler(minYRotation, 0, 0);

        //set up event trigger to rotate model 
        InitTrigger();

        //center the selected object in 3D viewer
        CentreObject();

        //set up hover events
        if (onHoverReference != null)
        {
            onHoverReference.hoverEnterListener = () =>
            {
                m_isHovered = true;
            };

            onHoverReference.hoverExitListener = () =>
            {
                m_isHovered = false;
            };
        }
        else
        {
            // By this point InitTrigger and CentreObject have already run.
            throw new Exception("RotateModelViewer: The OnHoverReference component is null or hasn't been assigned!");
        }

        ResetCamera();
    }

    /// <summary>
    /// Prepare RotateModelViewer for use within Player for AR 3D Model viewer.
    /// </summary>
    /// <param name="_orientation">The current device orientation.</param>
    public void SetupForPlayer3DMode(DeviceOrientation _orientation)
    {
        m_orientation = _orientation;

        switch (_orientation)
        {
            // Rolls the camera to match the device; other orientations keep the current roll, and
            // Update then rotates nothing.
            case DeviceOrientation.Portrait: camZoom.vuforiaCam.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f); break;
            case DeviceOrientation.LandscapeLeft: camZoom.vuforiaCam.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f); break;
            case DeviceOrientation.LandscapeRight: camZoom.vuforiaCam.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 270.0f); break;
        }
    }

    #region MonoBehaviour Event Functions

    // Use this for initialization
    protected virtual void Start()
    {
        //set up camera position for use with ResetCam buttons
        m_startCameraPos   = cameraRotateObject.transform.localPosition;
        m_startCameraRot = Quaternion.Euler(minYRotation, 0 , 0);

        if (zoomSlider == null)
        {
            throw new Exception("RotateModelViewer: The zoomSlider component is null or cannot be found!");
        }

        //set up event trigger to rotate model 
        InitTrigger();

        //center the selected object in 3D viewer
        CentreObject();

        //set up hover events
        if (onHoverReference != null)
        {
            onHoverReference.hoverEnterListener = () =>
            {
                m_isHovered = true;
            };

            onHoverReference.hoverExitListener = () =>
            {
                m_isHovered = false;
            };
        }
        else
        {
            throw new Exception("RotateModelViewer: The property onHoverReference is null or hasn't been assigned!");
        }
    }

    #endregion

    /// <summary>
    /// Prepare event triggers.
    /// </summary>
    private void InitTrigger()
    {
        //create delegate functions for detecting pointerdown, up and drag
        m_eventTrigger = GetComponent<EventTrigger>();

        // Entries are appended each time InitTrigger runs; the handlers only set flags, so
        // repeating setup does not change behaviour.
        EventTrigger.Entry pointerDown = new EventTrigger.Entry();
        pointerDown.eventID = EventTriggerType.PointerDown;
        pointerDown.callback.AddListener((data) => { OnPointerDown((PointerEventData)data); });
        m_eventTrigger.triggers.Add(pointerDown);

        EventTrigger.Entry pointerUp = new EventTrigger.Entry();
        pointerUp.eventID = EventTriggerType.PointerUp;
        pointerUp.callback.AddListener((data) => { OnPointerUp((PointerEventData)data); });
        m_eventTrigger.triggers.Add(pointerUp);

        EventTrigger.Entry beginDrag = new EventTrigger.Entry();
        beginDrag.eventID = EventTriggerType.BeginDrag;
        beginDrag.callback.AddListener((data) => { OnBeginDrag((PointerEventData)data); });
        m_eventTrigger.triggers.Add(beginDrag);

    }

    public void OnPointerDown(PointerEventData _pointer)
    {
        // A press only starts rotation while the pointer is over the viewer.
        if (m_isHovered)
        {
            m_mouseDown = true;
            /* Detecting if a mouse is pressed or touch screen input is received, and enabling a press for the initial frame
             * to remove the large delta produced by an initial offset from zero. 
             * OnPointerUp, m_mouseDown, and m_firstPress are all reset for use on next press detection
             */
            m_firstPress = true;

            m_data = objectToMove.GetComponentInChildren<ViewStateSelector>();
        }
    }

    public void OnPointerUp(PointerEventData _pointer)
    {
        m_mouseDown = false;
    }

    public void OnBeginDrag(PointerEventData _pointer)
    {
        // A drag starts rotation without the hover check.
        m_mouseDown = true;
        m_firstPress = true;
    }

    public void Update()
    {
        if (objectToMove == null)
        {
            return;
        }
        else if (!m_mouseDown && onHoverReference != null)
        {
            //reset the camera on the y-axis for rotation on the x-axis.
            if (m_yAxisCamMovement != null)
            {
                m_yAxisCamMovement.AssignYPosition(0.0f);
            }
            return;
        }
        else
        {
            // On the first frame the delta is zeroed, so the jump from the pointer's starting
            // offset does not spin the model.
            float xDif = ((m_firstPress) ? 0.0f : Input.GetAxis("Mouse X")) * rotSpeed * Mathf.Deg2Rad;
            float yDif = ((m_firstPress) ? 0.0f : Input.GetAxis("Mouse Y")) * rotSpeed * Mathf.Deg2Rad;

            MoveCamOnYAxis();

            m_firstPress = false;

            // Axes are swapped to follow the 90° and 270° camera roll, so dragging still matches
            // the screen direction.
            switch (m_orientation)
            {
                case DeviceOrientation.Portrait:
                    RotateObject(xDif);
                    RotateCamera(yDif);
                    break;
                case DeviceOrientation.LandscapeLeft:
                    RotateObject(-yDif);
                    RotateCamera(xDif);
                    break;
                case DeviceOrientation.LandscapeRight:
                    RotateObject(yDif);
                    RotateCamera(-xDif);
                    break;
            }
        }
    }

    private void HandlePinchZoomInput()
    {
        Debug.Log("PinchZooming from RotateModelViewer");
		
        //CALL PINCH ZOOM FROM HERE
        
		camZoom?.PinchZoom(zoomSlider, -0.05f);
    }

    private void RotateObject(float _rotX)
    {
        objectToMove.transform.Rotate(Vector3.up, -_rotX);
    }

    private void RotateCamera(float _rotY)
    {
        cameraRotateObject.transform.Rotate(Vector3.right, -_rotY);
        Vector3 angles = cameraRotateObject.transform.eulerAngles;
        // eulerAngles reports 0 to 360; a pitch of -10 reads as 350 and is shifted back before
        // clamping, or it would snap to maxYRotation.
        if (angles.x > 180f) angles.x -= 360f;
        angles.x = Mathf.Clamp(angles.x, minYRotation, maxYRotation);
        // Only pitch is kept, so yaw and roll cannot drift in from Rotate.
        angles.y = 0.0f;
        angles.z = 0.0f;
        cameraRotateObject.transform.eulerAngles = angles;
    }

    private void MoveCamOnYAxis()
    {
        if (m_yAxisCamMovement != null)
        {
            // The same Mouse Y input drives both pitch and height.
            float yMov = (m_firstPress ? 0.0f : Input.GetAxis("Mouse Y")) * m_movementSpeed * Mathf.Deg2Rad;

            m_yAxisCamMovement.AssignYPosition(yMov);
        }
    }

    public void CentreObject()
    {
        m_data = objectToMove.GetComponentInChildren<ViewStateSelector>();

        if (m_data != null)
        {
            m_data.gameObject.transform.localPosition = Vector3.zero;

            // Rotates before measuring, because collider bounds are world-axis aligned and change
            // with rotation.
            m_data.gameObject.transform.localRotation = Quaternion.Euler(0, 180f + CreationKitUIController.Instance.encounterManager.GetCurrentStageDataRotation(), 0);
            var bound = GetChildColliderBounds(m_data.gameObject);
            m_data.gameObject.transform.localPosition = Vector3.zero - bound.center;
        }
    }

    public void ResetCamera(bool fitToScreen = true)
    {
        cameraRotateObject.transform.localPosition = m_startCameraPos;
        cameraRotateObject.transform.localRotation = m_startCameraRot;

        if (fitToScreen)
        {
            FitToScreen();
        }
    }

    public void ResetModel()
    {
        objectToMove.transform.eulerAngles = new Vector3(0,0,0);
        ResetCamera(false);
    }

    public void FitToScreen()
    {
        if (!modelViewCam.gameObject.activeInHierarchy)
        {
            modelViewCam.gameObject.SetActive(true);
        }

        modelViewCam.fieldOfView = defaultFOV;
        CameraZoomToFit();
    }

    /// <summary>
    /// Move the camera to a position where the entire model can be seen.
    /// This is relative to the objectToMove position and bounds.
    /// This should be called when a new model is set as the value to move.
    /// </summary>
    public void CameraZoomToFit()
    {
        Bounds b = GetChildColliderBounds(objectToMove);

        // Distance to the near face of the bounds, not to the model's centre.
        var fOVdepth = Vector3.Distance(modelViewCam.transform.position, objectToMove.transform.position) - b.extents.z;
        // The larger of height and width decides the fit.
        var yLength = b.size.y >= b.size.x ? b.size.y : b.size.x;

        // Example: a size of 2 at depth 4 gives 2·atan(0.25) ≈ 28.1°, clamped to 5–50.
        modelViewCam.fieldOfView = Mathf.Clamp(2.0f * Mathf.Atan(yLength * 0.5f / fOVdepth) * Mathf.Rad2Deg, MinimumFOV, MaximumFOV);

        // Zero bounds mean no colliders; the computed angle would be 0 clamped to 5, so the
        // default is used instead.
        if (b.size == Vector3.zero)
        {
            modelViewCam.fieldOfView = defaultFOV;
        }

        if (zoomSlider != null)
        {
            // Keeps the slider in step with the fitted angle.
            zoomSlider.SetValue(modelViewCam.fieldOfView);
        }
    }

    /// <summary>
    /// Gets the combined total bounds of all the child colliders.
    /// </summary>
    /// <returns>The bounds of everything inside the GameObject.</returns>
    private Bounds GetChildColliderBounds(GameObject go)
    {
        Collider[] colliders = go.GetComponentsInChildren<Collider>();
        if (colliders.Length > 0)
        {
            Bounds b = colliders[0].bounds; //encapsulate all child components
            for (int i = 1; i < colliders.Length; ++i) //note: count starts at 1, not 0, as we've already used the 0th index when initialising Bounds.
            {
                b.Encapsulate(colliders[i].bounds);
            }

            return b;
        }
        else //if no child colliders just return empty bounds
        {
            // Zero-size bounds tell CameraZoomToFit there are no colliders.
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
