/*
 * Builds the camera rigs of the creation kit's 3D views in code. A nested orbit rig and its option
 * controls are handed to the CameraOrbitController. A model viewer's camera, y movement, rotation
 * limits and zoom slider are wired into RotateModelViewer. Fields with m_ names are written
 * through Set by name, and public ones are assigned directly. BuildCameraOrbit writes into
 * cameraOrbit, so BuildCreationKit creates that controller first. A render capture with a small
 * render texture and a screenshot button completes the views.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Wellatec.Ardent.CK;

namespace Host
{
    public partial class ClientScene
    {
        public Slider orbitSpeedSlider;
        public Slider panSpeedSlider;
        public Toggle invertXToggle;
        public Toggle invertYToggle;
        public RotateModelViewer modelViewer;
        public RenderCapture renderCapture;
        public Button screenshotButton;

        /// <summary>The orbit rig of the creation kit's 3D view (y anchor, x anchor, camera 10 back) and its options
        /// menu controls, set before the controller is filled (called from BuildCreationKit).</summary>
        private void BuildCameraOrbit(Transform _root)
        {
            // Each part is a child of the one before, so turning the y anchor carries the x anchor
            // and the camera with it. The camera's local z of -10 keeps it 10 units from the
            // pivot.
            GameObject yAnchor = Child(_root, "OrbitYAnchor");
            GameObject xAnchor = Child(yAnchor.transform, "OrbitXAnchor");
            GameObject camera = Child(xAnchor.transform, "OrbitCamera");
            camera.transform.localPosition = new Vector3(0f, 0f, -10f);
            Set(cameraOrbit, "m_orbitCamera", camera.AddComponent<Camera>());
            Set(cameraOrbit, "m_yAxisAnchorTransform", yAnchor.transform);
            Set(cameraOrbit, "m_xAxisAnchorTransform", xAnchor.transform);

            Transform options = Child(_root, "CameraOptions", true).transform;
            // The assignment inside each argument both hands the control to the controller and
            // keeps it in a public field of this class.
            Set(cameraOrbit, "m_orbitSpeedSlider", orbitSpeedSlider = Child(options, "OrbitSpeed", true).AddComponent<Slider>());
            Set(cameraOrbit, "m_panningSpeedSlider", panSpeedSlider = Child(options, "PanSpeed", true).AddComponent<Slider>());
            Set(cameraOrbit, "m_invertXOrbitToggle", invertXToggle = Child(options, "InvertX", true).AddComponent<Toggle>());
            Set(cameraOrbit, "m_invertYOrbitToggle", invertYToggle = Child(options, "InvertY", true).AddComponent<Toggle>());
        }

        /// <summary>The model viewer (drag area with hover and event triggers, the model holder, a camera rig whose
        /// camera moves on y, and a FOV slider carrying the pinch zoom) and the render capture with its screenshot
        /// button, render camera and card.</summary>
        private void BuildCamera(Transform _root)
        {
            GameObject viewer = Child(_root, "ModelViewer", true);
            viewer.AddComponent<EventTrigger>();
            modelViewer = viewer.AddComponent<RotateModelViewer>();
            modelViewer.objectToMove = Child(viewer.transform, "ModelHolder");
            modelViewer.cameraRotateObject = Child(viewer.transform, "CameraRig");
            GameObject camera = Child(modelViewer.cameraRotateObject.transform, "ModelViewCamera");
            camera.transform.localPosition = new Vector3(0f, 0f, -10f);
            modelViewer.modelViewCam = camera.AddComponent<Camera>();
            YAxisCameraMovement yMovement = camera.AddComponent<YAxisCameraMovement>();
            Set(yMovement, "m_lowerLimit", 0f);
            Set(yMovement, "m_upperLimit", 10f);
            Set(modelViewer, "m_yAxisCamMovement", yMovement);
            modelViewer.minYRotation = 10f;
            modelViewer.maxYRotation = 60f;
            modelViewer.onHoverReference = Child(viewer.transform, "Viewport", true).AddComponent<OnHover>();

            GameObject zoom = Child(viewer.transform, "ZoomSlider", true);
            modelViewer.zoomSlider = zoom.AddComponent<Slider>();
            // The range is set before the value. A new Slider's range is 0 to 1, so setting 40
            // first would clamp it to 1; in this order 40 lies inside 5 to 50 and stays.
            modelViewer.zoomSlider.minValue = 5f;
            modelViewer.zoomSlider.maxValue = 50f;
            modelViewer.zoomSlider.value = 40f;
            modelViewer.camZoom = zoom.AddComponent<CameraZoom>();
            modelViewer.camZoom.vuforiaCam = modelViewer.modelViewCam;
            Set(modelViewer.camZoom, "m_mySlider", modelViewer.zoomSlider);

            GameObject capture = Child(_root, "RenderCapture");
            renderCapture = capture.AddComponent<RenderCapture>();
            Camera renderCamera = Child(capture.transform, "RenderCamera").AddComponent<Camera>();
            // 32 by 18 pixels keeps a 16:9 ratio (32/18 = 16/9), with a 24-bit depth buffer.
            renderCamera.targetTexture = new RenderTexture(32, 18, 24);
            Set(renderCapture, "m_renderCam", renderCamera);
            Set(renderCapture, "m_cardObject", Child(capture.transform, "Card"));
            screenshotButton = Child(_root, "ScreenshotButton", true).AddComponent<Button>();
            // This is a runtime listener, so each press of the button calls TakeScreenShot on this
            // capture.
            screenshotButton.onClick.AddListener(renderCapture.TakeScreenShot);
        }
    }
}
