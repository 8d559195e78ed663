using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Evleren.Ardent.Data;
using Evleren.Core;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Wellatec.Ardent.Utils;
using Wellatec.Core.CameraControls;
using Wellatec.Core.UI.ViewModels;
using Wellatec.Core.Utils;
using Xunit;

public class CameraTests : ClientTest
{
    public CameraTests(BackendFixture _backend) : base(_backend) { }

    private class DeviceViewModel : RotationEnabledViewModel { }

    private static PointerEventData Pointer() { return new PointerEventData(EventSystem.current); }

    private static void Near(float _expected, float _actual, float _tolerance = 1e-3f)
    {
        Assert.InRange(_actual, _expected - _tolerance, _expected + _tolerance);
    }

    private static void Near(Vector3 _expected, Vector3 _actual)
    {
        Assert.True((_expected - _actual).magnitude < 1e-3f, "expected " + _expected + " but was " + _actual);
    }

    /// <summary>Angles in degrees, equal modulo 360.</summary>
    private static void NearAngle(float _expected, float _actual)
    {
        Near(0f, ((_actual - _expected) % 360f + 540f) % 360f - 180f);
    }

    private static GameObject Child(GameObject _parent, string _name)
    {
        GameObject child = new GameObject(_name);
        child.transform.SetParent(_parent.transform, false);
        return child;
    }

    private static bool Logged(string _text) { return EngineLoop.log.Any(_l => _l.message.Contains(_text)); }

    /// <summary>Loads the creation kit and runs its first frame (Start).</summary>
    private Transform LoadCreationKit()
    {
        Do(() => scene.Load("GMCreationKit"));
        EngineLoop.RunFrames(1);
        return scene.cameraOrbit.transform.root;
    }

    /// <summary>The size and the raw (filtered, inflated) rows of an RGBA PNG.</summary>
    private static (int width, int height, byte[] rows) Png(string _path)
    {
        byte[] png = File.ReadAllBytes(_path);
        int width = 0, height = 0;
        MemoryStream data = new MemoryStream();
        for (int at = 8; at < png.Length;)
        {
            int length = (png[at] << 24) | (png[at + 1] << 16) | (png[at + 2] << 8) | png[at + 3];
            string type = System.Text.Encoding.ASCII.GetString(png, at + 4, 4);
            if (type == "IHDR") { width = (png[at + 10] << 8) | png[at + 11]; height = (png[at + 14] << 8) | png[at + 15]; }
            if (type == "IDAT") data.Write(png, at + 8, length);
            at += length + 12;
        }
        data.Position = 0;
        MemoryStream rows = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(data, CompressionMode.Decompress)) zlib.CopyTo(rows);
        return (width, height, rows.ToArray());
    }

    [Fact]
    public void OrbitControllerOrbitsPansAndZoomsOverItsImageAndKeepsItsSettings()
    {
        // Settings saved in an earlier session.
        Do(() => { PlayerPrefs.SetString("PPPanSpeed", "250"); PlayerPrefs.SetString("PPInvertXAxis", "True"); });
        Transform root = LoadCreationKit();
        CameraOrbitController orbit = scene.cameraOrbit;
        Transform yAnchor = root.Find("OrbitYAnchor"), xAnchor = root.Find("OrbitYAnchor/OrbitXAnchor");
        Camera camera = xAnchor.GetComponentInChildren<Camera>();
        Assert.Equal((100f, 500f, 100f), (scene.orbitSpeedSlider.minValue, scene.orbitSpeedSlider.maxValue, scene.orbitSpeedSlider.value));
        Assert.Equal((100f, 500f, 250f), (scene.panSpeedSlider.minValue, scene.panSpeedSlider.maxValue, scene.panSpeedSlider.value));
        Assert.True(scene.invertXToggle.isOn);
        Assert.False(scene.invertYToggle.isOn);

        Do(() => { scene.orbitSpeedSlider.value = 300f; scene.invertYToggle.OnPointerClick(Pointer()); });
        Assert.Equal("300", PlayerPrefs.GetString("PPOrbitSpeed"));
        Assert.Equal("True", PlayerPrefs.GetString("PPInvertYAxis"));

        // A press and a scroll outside the image move nothing.
        Input.SetMouseButton(0, true);
        Input.SetAxis("Mouse X", 1f);
        Input.SetAxis("Mouse Y", 1f);
        Input.SetAxis("Mouse ScrollWheel", 0.5f);
        EngineLoop.RunFrames(1);
        Assert.Equal(Vector3.zero, xAnchor.eulerAngles);
        Assert.Equal(60f, camera.fieldOfView);

        // Over it, one frame at 300 degrees a second, both axes inverted: pitch +5, yaw -5; the scroll zooms in.
        Do(() => orbit.OnPointerEnter(Pointer()));
        EngineLoop.RunFrames(1);
        NearAngle(5f, xAnchor.eulerAngles.x);
        NearAngle(-5f, yAnchor.eulerAngles.y);
        Near(60f - 0.5f * 10f / 60f, camera.fieldOfView);

        // Pitch stays within 0..80, also when pushed on past the horizon.
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Mouse Y", 100f);
        EngineLoop.RunFrames(1);
        NearAngle(80f, xAnchor.eulerAngles.x);
        Input.SetAxis("Mouse Y", -100f);
        EngineLoop.RunFrames(2);
        NearAngle(0f, xAnchor.eulerAngles.x);
        // With a minimum below the horizon, a slow tilt down stops there and does not jump to the top.
        Host.ClientScene.Set(orbit, "m_xAxisMinimumAngleClampDegrees", -10f);
        Input.SetAxis("Mouse Y", -1f);
        EngineLoop.RunFrames(3);
        NearAngle(-10f, xAnchor.eulerAngles.x);

        // A drag begun over the image goes on outside it until the button is released.
        Do(() => orbit.OnPointerExit(Pointer()));
        Input.SetAxis("Mouse Y", 0f);
        Input.SetAxis("Mouse X", -1f);
        EngineLoop.RunFrames(1);
        NearAngle(0f, yAnchor.eulerAngles.y);
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrames(1);
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        NearAngle(0f, yAnchor.eulerAngles.y);
        Input.SetMouseButton(0, false);

        // Zoom is clamped to 75; panning right at 75 degrees moves 1.1 x 250 / 60 along the anchor's right.
        Do(() => orbit.OnPointerEnter(Pointer()));
        Input.SetAxis("Mouse ScrollWheel", -100f);
        EngineLoop.RunFrames(1);
        Assert.Equal(75f, camera.fieldOfView);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Input.SetAxis("Mouse X", 1f);
        Input.SetMouseButton(1, true);
        EngineLoop.RunFrames(1);
        Near(new Vector3(-1.1f * 250f / 60f, 0f, 0f), yAnchor.position);

        // Without the options menu's sliders the rest is still set up: the saved X inversion shows on its toggle.
        Toggle invertX = null;
        Do(() =>
        {
            CameraOrbitController bare = new GameObject("BareOrbit").AddComponent<CameraOrbitController>();
            Host.ClientScene.Set(bare, "m_orbitCamera", camera);
            Host.ClientScene.Set(bare, "m_yAxisAnchorTransform", yAnchor);
            Host.ClientScene.Set(bare, "m_xAxisAnchorTransform", xAnchor);
            Host.ClientScene.Set(bare, "m_invertXOrbitToggle", invertX = new GameObject("InvertX").AddComponent<Toggle>());
        });
        EngineLoop.RunFrames(1);
        Assert.True(invertX.isOn);
    }

    [Fact]
    public void CentringTheCameraOnTheStageAnimatesTheOrbitToFitItsColliders()
    {
        Transform root = LoadCreationKit();
        Transform yAnchor = root.Find("OrbitYAnchor");
        Camera camera = yAnchor.GetComponentInChildren<Camera>();

        // No stage loaded: nothing to centre on.
        Do(() => scene.creationKit.CentreCameraOnObject());
        EngineLoop.RunFrames(30);
        Assert.Equal(60f, camera.fieldOfView);

        GameObject stage = new GameObject("Stage");
        stage.transform.position = new Vector3(3f, 0f, 4f);
        Child(stage, "Body").AddComponent<Collider>().localBounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f));
        Child(stage, "Base").AddComponent<Collider>().localBounds = new Bounds(new Vector3(0f, 0.25f, 0f), new Vector3(4f, 0.5f, 1f));
        typeof(EncounterManager).GetProperty("stageInstance").SetValue(scene.encounterManager, stage);
        Do(() => scene.creationKit.CentreCameraOnObject());
        EngineLoop.RunFrames(8);
        Assert.InRange(yAnchor.position.x, 0.1f, 2.9f);

        // Widest side 4 (+20%) seen from 10 - 1 (half the depth): FOV = 2 atan(2.4 / 9).
        EngineLoop.RunFrames(30);
        Near(stage.transform.position, yAnchor.position);
        Near(2f * Mathf.Atan(2.4f / 9f) * Mathf.Rad2Deg, camera.fieldOfView);
    }

    [Fact]
    public void ModelViewerCentresFitsAndTurnsTheModelAndCameraByDrag()
    {
        Transform root = LoadCreationKit();
        RotateModelViewer viewer = scene.modelViewer;
        Transform holder = viewer.objectToMove.transform, rig = viewer.cameraRotateObject.transform, camera = viewer.modelViewCam.transform;
        EventTrigger trigger = viewer.GetComponent<EventTrigger>();

        // Idle frames leave the camera where it is.
        EngineLoop.RunFrames(3);
        Near(new Vector3(0f, 0f, -10f), camera.position);

        // A model whose box (2 x 2 x 2) sits off its pivot is turned to face the camera and centred on the holder.
        GameObject model = null;
        Do(() => model = new GameObject("Model", typeof(ViewStateSelector)));
        Collider mesh = Child(model, "Mesh").AddComponent<Collider>();
        mesh.localBounds = new Bounds(new Vector3(1f, 1f, 0f), new Vector3(2f, 2f, 2f));
        model.transform.SetParent(holder, false);
        Do(() => viewer.SetupForAssetViewer());
        NearAngle(180f, model.transform.localEulerAngles.y);
        Near(Vector3.zero, mesh.bounds.center);
        // The camera rig starts at the lowest pitch; height 2 seen from 10 - 1: FOV = 2 atan(1 / 9), shown on the slider.
        NearAngle(10f, rig.eulerAngles.x);
        float fit = 2f * Mathf.Atan(1f / 9f) * Mathf.Rad2Deg;
        Near(fit, viewer.modelViewCam.fieldOfView);
        Near(fit, viewer.zoomSlider.value);
        Do(() => viewer.zoomSlider.value = 30f);
        Assert.Equal(30f, viewer.modelViewCam.fieldOfView);

        // A press outside the viewport drags nothing.
        Input.SetAxis("Mouse X", 2f);
        Input.SetAxis("Mouse Y", -1f);
        Do(() => trigger.OnPointerDown(Pointer()));
        EngineLoop.RunFrames(2);
        Assert.Equal(Quaternion.identity, holder.rotation);

        // Inside: the first frame of a press moves nothing, then each frame turns the model by 2 x 30 degrees (in
        // radians' worth) and pitches the camera down by 1 x 30.
        Do(() => viewer.onHoverReference.OnPointerEnter(Pointer()));
        Do(() => trigger.OnPointerDown(Pointer()));
        EngineLoop.RunFrames(3);
        NearAngle(-2f * 60f * Mathf.Deg2Rad, holder.eulerAngles.y);
        NearAngle(10f + 2f * 30f * Mathf.Deg2Rad, rig.eulerAngles.x);

        // A fast drag up stops at the lowest pitch; the camera's y step (100 x 0.1 in radians) takes it down until
        // the next step would leave the lower limit 0, without moving it sideways.
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Mouse Y", 100f);
        EngineLoop.RunFrames(19);
        NearAngle(10f, rig.eulerAngles.x);
        Assert.InRange(camera.position.y, 0f, 10f * Mathf.Deg2Rad);
        Near(0f, camera.position.x);
        Do(() => trigger.OnPointerUp(Pointer()));
        EngineLoop.RunFrames(1);
        Vector3 released = camera.position;
        EngineLoop.RunFrames(3);
        Near(released, camera.position);

        // Reset model: the model and rig go back, the zoom stays; fit to screen without a model: the default FOV.
        Do(() => viewer.ResetModel());
        Assert.Equal(Vector3.zero, holder.eulerAngles);
        NearAngle(10f, rig.eulerAngles.x);
        Assert.Equal(30f, viewer.modelViewCam.fieldOfView);
        model.transform.SetParent(null);
        Do(() => viewer.FitToScreen());
        Assert.Equal(60f, viewer.modelViewCam.fieldOfView);

        // 3D mode in landscape: the camera rolls 90 degrees and a vertical drag turns the model.
        Do(() => viewer.SetupForPlayer3DMode(DeviceOrientation.LandscapeLeft));
        NearAngle(90f, camera.localEulerAngles.z);
        Input.SetAxis("Mouse Y", 1f);
        Do(() => trigger.OnPointerDown(Pointer()));
        EngineLoop.RunFrames(2);
        NearAngle(30f * Mathf.Deg2Rad, holder.eulerAngles.y);
    }

    [Fact]
    public void ZoomSliderFollowsAPinchAndResetsOnADoubleTapInTheCentre()
    {
        LoadCreationKit();
        Slider slider = scene.modelViewer.zoomSlider;
        CameraZoom zoom = scene.modelViewer.camZoom;
        EngineLoop.RunFrames(60);

        // Two fingers (the first by the edge, so no tap) 100 px apart spread to 120: the slider goes up by 20 x 0.001;
        // pinched far together it stops at 5.
        Input.SetTouches(new Touch { position = new Vector2(100f, 540f), deltaPosition = new Vector2(-10f, 0f) },
            new Touch { position = new Vector2(220f, 540f), deltaPosition = new Vector2(10f, 0f) });
        EngineLoop.RunFrames(1);
        Near(40.02f, slider.value);
        Input.SetTouches(new Touch { position = new Vector2(100f, 540f), deltaPosition = new Vector2(-20000f, 0f) },
            new Touch { position = new Vector2(220f, 540f), deltaPosition = new Vector2(20000f, 0f) });
        EngineLoop.RunFrames(1);
        Assert.Equal(5f, slider.value);

        // A tap at the edge is no first tap; two taps in the centre within 0.75 s go back to the starting 40.
        Touch edge = new Touch { position = new Vector2(50f, 540f), phase = TouchPhase.Began };
        Touch centre = new Touch { position = new Vector2(960f, 540f), phase = TouchPhase.Began };
        foreach (Touch tap in new[] { edge, centre, centre })
        {
            Assert.Equal(5f, slider.value);
            Input.SetTouches(tap);
            EngineLoop.RunFrames(1);
            Input.SetTouches();
            EngineLoop.RunFrames(15);
        }
        Assert.Equal(40f, slider.value);

        // Taps more than 0.75 s apart are two single taps.
        Do(() => slider.value = 20f);
        for (int i = 0; i < 2; i++)
        {
            EngineLoop.RunFrames(50);
            Input.SetTouches(centre);
            EngineLoop.RunFrames(1);
            Input.SetTouches();
        }
        Assert.Equal(20f, slider.value);
        Do(() => zoom.ResetData());
        Assert.Equal(40f, slider.value);
    }

    [Fact]
    public void ArCameraSmoothsItsPoseKeepsItsFocusFlagAndFitsSkinnedModels()
    {
        GameObject ar = null;
        ARCameraSmoothing smoothing = null;
        CameraManager manager = null;
        Do(() =>
        {
            ar = new GameObject("ARCamera", typeof(Camera));
            manager = ar.AddComponent<CameraManager>();
            smoothing = ar.AddComponent<ARCameraSmoothing>();
        });
        EngineLoop.RunFrames(1);
        void Track(float _x, float _yaw)
        {
            Do(() =>
            {
                ar.transform.position = new Vector3(_x, 0f, 0f);
                ar.transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
                smoothing.OnTrackablesUpdated();
            });
            EngineLoop.RunFrames(1);
        }

        // The last three poses are averaged.
        Track(0f, 10f);
        Track(0f, 20f);
        Track(3f, 30f);
        Near(new Vector3(1f, 0f, 0f), ar.transform.position);
        NearAngle(20f, ar.transform.eulerAngles.y);
        Track(3f, 30f);
        Near(new Vector3(2f, 0f, 0f), ar.transform.position);
        // 8.5 from the oldest pose: the window grows to round(6.5) = 6 poses, so none is dropped.
        Track(8.5f, 30f);
        Near(new Vector3(14.5f / 4f, 0f, 0f), ar.transform.position);

        Assert.Same(ar.GetComponent<Camera>(), manager.arCamera);
        Do(() => manager.SetCanFocus(false));
        Assert.False(manager.canFocus);
        Do(() => manager.ToggleFocus());
        Assert.True(manager.canFocus);
        Do(() => manager.InvertedSetCanFocus(true));
        Assert.False(manager.canFocus);
        Assert.True(Logged("Camera Focus Set to: False"));

        // Two skinned meshes make a 3 x 2 x 1 box around (0, 1, 0): the camera moves to y 1 and its FOV is
        // 2.5 atan(1.5 / (distance to the origin - 0.5)).
        Camera camera = new GameObject("ModelCamera", typeof(Camera)).GetComponent<Camera>();
        camera.transform.position = new Vector3(2f, 5f, -10f);
        GameObject hero = new GameObject("Hero");
        hero.AddComponent<SkinnedMeshRenderer>().localBounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 0.5f));
        Child(hero, "Cloak").AddComponent<SkinnedMeshRenderer>().localBounds = new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(3f, 1f, 1f));
        Do(() => CameraZoomUtils.ZoomCameraToFitObject(camera, hero));
        Near(2.5f * Mathf.Atan(1.5f / ((float)Math.Sqrt(129.0) - 0.5f)) * Mathf.Rad2Deg, camera.fieldOfView);
        Near(new Vector3(2f, 1f, -10f), camera.transform.position);
        // Without skinned meshes: the default zoom, centred on y 0.
        Do(() => CameraZoomUtils.ZoomCameraToFitObject(camera, new GameObject("Empty", typeof(Collider))));
        Assert.Equal(CameraZoomUtils.DefaultZoom, camera.fieldOfView);
        Near(new Vector3(2f, 0f, -10f), camera.transform.position);
    }

    [Fact]
    public void ScreenshotsAreSavedAsPngsAndTheUserIsTold()
    {
        // The documents folder is the test's own.
        string home = Environment.GetEnvironmentVariable("HOME");
        string documents = Directory.CreateDirectory(Path.Combine(dataFolder, "Documents")).FullName;
        Environment.SetEnvironmentVariable("HOME", dataFolder);
        Transform root;
        try
        {
            root = LoadCreationKit();
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
        Camera renderCamera = root.Find("RenderCapture/RenderCamera").GetComponent<Camera>();
        GameObject card = root.Find("RenderCapture/Card").gameObject;
        Color background = new Color(1f, 0f, 0f, 1f);
        renderCamera.backgroundColor = background;

        Do(() => scene.screenshotButton.OnPointerClick(Pointer()));
        EngineLoop.RunFrames(2);
        string file = Directory.GetFiles(Directory.GetDirectories(documents).Single()).Single();
        Assert.Matches(@"RenderCapture-\d+\.png$", file);
        // Rendered on a clear background: every byte (filter and RGBA) is 0.
        (int width, int height, byte[] rows) = Png(file);
        Assert.Equal((32, 18), (width, height));
        Assert.Equal(18 * (32 * 4 + 1), rows.Length);
        Assert.True(rows.All(_b => _b == 0));
        Assert.Equal(background, renderCamera.backgroundColor);
        Assert.Null(RenderTexture.active);
        Assert.True(card.activeSelf);
        DialogueBoxVM dialogue = scene.interfaceFactory.GetComponentInChildren<DialogueBoxVM>();
        Assert.Equal("Screenshot", dialogue.headerText);
        Assert.Equal("Screenshot Captured. Saved to " + file, dialogue.bodyText);

        // A gallery screenshot is turned upright when the device is held in landscape.
        int screenWidth = Screen.width, screenHeight = Screen.height;
        Screen.width = 8;
        Screen.height = 4;
        try
        {
            DeviceViewModel device = null;
            Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
            Do(() => device = new GameObject("Device").AddComponent<DeviceViewModel>());
            EngineLoop.RunFrames(1);
            Do(() => ScreenshotUtils.TakeScreenshot("turned", device));
            Do(() => ScreenshotUtils.TakeScreenshot("plain.png"));
        }
        finally
        {
            Screen.width = screenWidth;
            Screen.height = screenHeight;
        }
        string album = Directory.GetDirectories(Path.Combine(Application.persistentDataPath, "Gallery")).Single();
        (int width, int height, byte[] rows) turned = Png(Path.Combine(album, "turned.png"));
        Assert.Equal((4, 8), (turned.width, turned.height));
        // Every pixel of the (opaque black) capture is carried over.
        Assert.True(Enumerable.Range(0, 8).All(_y => Enumerable.Range(0, 4).All(_x => turned.rows[_y * 17 + 1 + _x * 4 + 3] == 255)));
        Assert.Equal((8, 4), (Png(Path.Combine(album, "plain.png")).width, Png(Path.Combine(album, "plain.png")).height));
    }

    [Fact]
    public void InteractableAppendsItsPresetMaterialToTheChosenRenderersAndRestoresThem()
    {
        Material skin = new Material(Shader.Find("Standard")), cloth = new Material(Shader.Find("Standard")), aura = new Material(Shader.Find("Glow"));
        MaterialOptionsScriptable options = ScriptableObject.CreateInstance<MaterialOptionsScriptable>();
        options.premadeMaterialOptions.Add(new MaterialOptions { name = "Aura", chosenMaterial = aura });
        GameObject stage = new GameObject("Stage");
        GameObject bodyObject = Child(stage, "Body");
        Renderer body = bodyObject.AddComponent<Renderer>();
        body.materials = new[] { skin, cloth };
        Renderer cape = Child(bodyObject, "Cape").AddComponent<Renderer>();
        cape.materials = new[] { cloth };

        // The same renderer twice and a path that is not in the model are skipped.
        Interactable interactable = new Interactable { selectedInteractableGUID = "Stage|Body" };
        interactable.materialsToAdd.Add(new MaterialsAdded
        {
            materialToAdd = options.premadeMaterialOptions.Single(_o => _o.name == "Aura").chosenMaterial,
            selectedRenderersGUID = { "Stage|Body", "InteractableBase|Cape", "Stage|Body", "Stage|Sword" }
        });
        Do(() => interactable.FillListData(stage, null));
        Assert.True(Logged("Render Already has key stored: Body"));

        Do(() => { interactable.ApplyMaterial(); interactable.ApplyMaterial(); });
        Assert.Equal(new[] { skin, cloth, aura }, body.materials);
        Assert.Equal(new[] { cloth, aura }, cape.materials);
        Do(() => interactable.ResetMaterials());
        Assert.Equal(new[] { skin, cloth }, body.materials);
        Assert.Equal(new[] { cloth }, cape.materials);

        // A copy has the paths but no captured renderers until it is filled itself.
        Interactable copy = new Interactable(interactable);
        Do(() => copy.ApplyMaterial());
        Assert.Equal(new[] { skin, cloth }, body.materials);
        Assert.Equal(4, copy.materialsToAdd[0].selectedRenderersGUID.Count);

        // An interactable whose own object is not in the model still takes its materials.
        Interactable gone = new Interactable { selectedInteractableGUID = "Stage|Gone" };
        gone.materialsToAdd.Add(new MaterialsAdded { materialToAdd = aura, selectedRenderersGUID = { "Stage|Body" } });
        Do(() => { gone.FillListData(stage, null); gone.ApplyMaterial(); });
        Assert.Equal(new[] { skin, cloth, aura }, body.materials);
    }

    [Fact]
    public void HeldButtonTellsATapFromAHold()
    {
        ButtonOnHold button = null;
        int clicks = 0, holds = 0;
        Do(() =>
        {
            button = new GameObject("HoldButton").AddComponent<ButtonOnHold>();
            button.onClickEvents = new UnityEvent();
            button.onHoldEvents = new UnityEvent();
            button.onClickEvents.AddListener(() => clicks++);
            button.onHoldEvents.AddListener(() => holds++);
        });
        EventTrigger[] triggers = button.GetComponents<EventTrigger>();
        Touch finger = new Touch { position = new Vector2(100f, 100f) };
        void Press()
        {
            Input.SetTouches(finger);
            Do(() => triggers[0].OnPointerDown(Pointer()));
        }

        // Let go after 0.33 s: a click on the first frame without the finger, and none from the exit that follows.
        Press();
        EngineLoop.RunFrames(20);
        Assert.Equal((0, 0), (clicks, holds));
        Input.SetTouches();
        EngineLoop.RunFrames(1);
        Do(() => triggers[1].OnPointerExit(Pointer()));
        Assert.Equal((1, 0), (clicks, holds));

        // Held 0.75 s: one hold, and no click when let go; a pointer passing over without a press gives nothing.
        Press();
        EngineLoop.RunFrames(60);
        Input.SetTouches();
        Do(() => triggers[1].OnPointerExit(Pointer()));
        EngineLoop.RunFrames(5);
        Do(() => triggers[1].OnPointerExit(Pointer()));
        Assert.Equal((1, 1), (clicks, holds));

        // Sliding off the button cancels the hold and counts as a click.
        Press();
        EngineLoop.RunFrames(10);
        Do(() => triggers[1].OnPointerExit(Pointer()));
        EngineLoop.RunFrames(60);
        Assert.Equal((2, 1), (clicks, holds));
    }

    [Fact]
    public void InternetCheckTellsTheUserWhenOffline()
    {
        bool online = false;
        Do(() => online = PermissionUtilities.CanReachInternet());
        Assert.True(online);
        Application.internetReachability = NetworkReachability.NotReachable;
        Application.platform = RuntimePlatform.Android;
        try
        {
            // Asked quietly (as the app does at boot), no dialogue; on the camera permission focus check neither.
            Do(() => online = PermissionUtilities.CanReachInternet(false));
            Do(() => PermissionUtilities.CheckPermissionsOnApplicationFocus(true));
            Assert.False(online);
            Assert.Null(scene.interfaceFactory.GetComponentInChildren<DialogueBoxVM>());
            Do(() => online = PermissionUtilities.CanReachInternet());
        }
        finally
        {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
        Assert.False(online);
        DialogueBoxVM dialogue = scene.interfaceFactory.GetComponentInChildren<DialogueBoxVM>();
        Assert.Equal("No Internet Connection", dialogue.headerText);
        Assert.Contains("requires an internet connection", dialogue.bodyText);
    }

    [Fact]
    public void UtilitiesFindPathsColoursNamesTouchesAndLogs()
    {
        Do(Utilities);
    }

    private static void Utilities()
    {
        // Root > Arm > Hand > Root, and Root > hand.
        GameObject root = new GameObject("Root");
        GameObject arm = Child(root, "Arm"), hand = Child(arm, "Hand"), echo = Child(hand, "Root"), otherHand = Child(root, "hand");
        Assert.Equal("Root|Arm|Hand", GameObjectGUIDUtils.GetGUIDFromGameObject(hand));
        Assert.Same(hand, GameObjectGUIDUtils.FindGameObjectFromGUID(root.transform, "Root|Arm|Hand"));
        Assert.Same(hand, GameObjectGUIDUtils.FindGameObjectFromGUID(root.transform, "Prefab Mode in Context|Arm|Hand"));
        Assert.Null(GameObjectGUIDUtils.FindGameObjectFromGUID(root.transform, "Root|Leg"));
        Assert.True(Logged("Failed Name: Leg"));
        Assert.Null(GameObjectGUIDUtils.FindGameObjectFromGUID(root.transform, "Root"));
        Assert.Equal("Root|Arm", GameObjectGUIDUtils.GetGUIDFromArray(new[] { "Root", "Arm" }));
        GameObject context = new GameObject("Prefab Mode in Context");
        Child(Child(context, "Model"), "Part");
        Assert.Equal("Model|Part", GameObjectGUIDUtils.GetGUIDFromGameObject(context.transform.Find("Model/Part").gameObject));

        // Breadth first finds the shallower "hand" (any case), depth first the one under Arm; the parent counts only
        // for the breadth-first searches.
        Assert.Same(otherHand.transform, root.transform.FindDeepChildBreadth("HAND"));
        Assert.Same(hand.transform, root.transform.FindDeepChildDepth("Hand"));
        Assert.Same(root.transform, root.transform.FindDeepChildBreadth("root"));
        Assert.Same(echo.transform, root.transform.FindDeepChildDepth("Root"));
        Assert.Equal(new[] { otherHand.transform, hand.transform }, root.transform.FindAllChildren("hand"));
        Assert.Equal(4, root.transform.ReturnAllChildrenUnderParent().Count);
        Assert.True(root.transform.FindIfChildrenHaveSameName());
        Assert.False(root.transform.DoesParentHaveChildWithName());
        Assert.True(root.transform.DoesParentHaveChildWithName("ARM"));
        Assert.False(root.transform.DoesParentHaveChildWithName("Root"));

        Color parchment = ColourUtils.ConvertHexToColorObject("#e2cea7", 0.75f);
        Near(226f / 255f, parchment.r);
        Near(206f / 255f, parchment.g);
        Near(167f / 255f, parchment.b);
        Assert.Equal(0.75f, parchment.a);
        Assert.Equal(1f, ColourUtils.ConvertHexToColorObject("#eaeaea", 2f).a);

        Assert.Equal("Stage 3", "Stage 2".IncrementGivenString());
        Assert.Equal("Stage 1", "Stage".IncrementGivenString());
        Assert.Equal("Stage A 1", "Stage A".IncrementGivenString());

        Assert.True(StringExtensions.Contains("Goblin Camp", "CAMP", StringComparison.OrdinalIgnoreCase));
        Assert.False(StringExtensions.Contains("Goblin Camp", "CAMP", StringComparison.Ordinal));
        Assert.Throws<ArgumentNullException>(() => StringExtensions.Contains("Goblin Camp", null, StringComparison.Ordinal));
        Assert.Throws<ArgumentException>(() => StringExtensions.Contains("Goblin Camp", "Camp", (StringComparison)99));

        "ABCD-1234".CopyToClipboard();
        Assert.Equal("ABCD-1234", GUIUtility.systemCopyBuffer);

        ConsoleProDebug.LogToFilter("joined", "Network");
        ConsoleProDebug.Watch("hp", "12");
        ConsoleProDebug.Search("goblin");
        Assert.True(Logged("joined\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"Network\"}"));
        Assert.True(Logged("hp : 12\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"hp\"}"));
        Assert.True(Logged("\nCPAPI:{\"cmd\":\"Search\" \"text\":\"goblin\"}"));

        // The centre of the 1920 x 1080 screen without a 10% margin: x 192..1728, y 108..972.
        Assert.True(new Touch { position = new Vector2(192f, 108f) }.IsTouchInCenterBounds());
        Assert.False(new Touch { position = new Vector2(191f, 540f) }.IsTouchInCenterBounds());
        Assert.False(new Touch { position = new Vector2(960f, 973f) }.IsTouchInCenterBounds());
        Assert.True(new Touch { position = new Vector2(0f, 0f) }.IsTouchInCenterBounds(0f));

        List<Color> colours = new List<Color>();
        float[] hsv = null;
        ColorChangedEvent colourChanged = new ColorChangedEvent();
        HSVChangedEvent hsvChanged = new HSVChangedEvent();
        colourChanged.AddListener(colours.Add);
        hsvChanged.AddListener((_h, _s, _v) => hsv = new[] { _h, _s, _v });
        colourChanged.Invoke(parchment);
        hsvChanged.Invoke(0.1f, 0.2f, 0.3f);
        Assert.Equal(new[] { parchment }, colours);
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, hsv);
    }
}
