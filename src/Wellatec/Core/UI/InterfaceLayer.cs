namespace Wellatec.Core.UI
{
    /// <summary>
    /// The canvas layer a window is opened on; InterfaceFactory holds one parent transform per layer.
    /// </summary>
    public enum InterfaceLayer
    {
        e_front
    }
}
