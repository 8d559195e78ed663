// Stands in for the engine's small UnityEngine enums: Space, TextAnchor, KeyCode, TouchPhase, DeviceOrientation,
// ScreenOrientation, RuntimePlatform, NetworkReachability, TextureFormat (members with the engine's numbers).
namespace UnityEngine
{
    /// <summary>Coordinate space a Transform move is given in.</summary>
    public enum Space
    {
        World = 0,
        Self = 1
    }

    /// <summary>Where text is anchored in its box.</summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    /// <summary>Keyboard keys.</summary>
    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        KeypadEnter = 271
    }

    /// <summary>Stage of a touch.</summary>
    public enum TouchPhase
    {
        Began = 0
    }

    /// <summary>Physical orientation of the device.</summary>
    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    /// <summary>Orientation the screen is drawn in.</summary>
    public enum ScreenOrientation
    {
        Portrait = 1,
        LandscapeLeft = 3
    }

    /// <summary>Platform the player runs on.</summary>
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    /// <summary>How the network can be reached.</summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>Pixel layout of a texture.</summary>
    public enum TextureFormat
    {
        ARGB32 = 5
    }
}
