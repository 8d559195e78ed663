using System.Collections.Generic;
using UnityEngine;
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;

/// <summary>
/// Opens windows from WindowSchemes: instantiates the scheme's prefab under the parent of the asked
/// layer and keeps the open windows, whose names analytics reads.
/// </summary>
public class InterfaceFactory : MonoBehaviour
{
    public static InterfaceFactory Instance;

    /// <summary>
    /// The orientation the interface is laid out in.
    /// </summary>
    public static ScreenOrientation screenOrientation { get { return Screen.orientation; } }

    /// <summary>
    /// The canvas size in canvas units for each orientation: the reference width across the short
    /// side, the long side following the screen's aspect. Set in Awake.
    /// </summary>
    public static Rect ScaledPortraitCanvasRect { get; private set; }
    public static Rect ScaledLandscapeCanvasRect { get; private set; }

    [Header("Layer Parents")]
    [SerializeField] private Transform m_frontLayerParent;

    [Header("Window Schemes")]
    [SerializeField] private WindowScheme m_dialogueBoxWindowScheme;

    [Tooltip("Canvas reference resolution in portrait")]
    [SerializeField] private Vector2 m_referenceResolution = new Vector2(1080f, 1920f);

    private List<InterfaceElement> m_openInterfaces = new List<InterfaceElement>();

    /// <summary>
    /// The names of the open windows, oldest first, comma separated.
    /// </summary>
    public string currentInterfaceNames
    {
        get
        {
            m_openInterfaces.RemoveAll(element => element == null);
            return string.Join(", ", m_openInterfaces.ConvertAll(element => element.name));
        }
    }

    private void Awake()
    {
        Instance = this;

        float shortSide = System.Math.Min(Screen.width, Screen.height);
        float longSide = System.Math.Max(Screen.width, Screen.height);
        float scaledLongSide = shortSide > 0f ? m_referenceResolution.x * longSide / shortSide : m_referenceResolution.y;
        ScaledPortraitCanvasRect = new Rect(0f, 0f, m_referenceResolution.x, scaledLongSide);
        ScaledLandscapeCanvasRect = new Rect(0f, 0f, scaledLongSide, m_referenceResolution.x);
    }

    /// <summary>
    /// Opens a window from the scheme on the layer, or inside _targetElement's window when given, and
    /// returns its InterfaceElement.
    /// </summary>
    public InterfaceElement CreateNewInterface(WindowScheme windowScheme, InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
    {
        Transform parent = _targetElement != null ? _targetElement.transform : m_frontLayerParent;
        GameObject window = Instantiate(windowScheme.windowPrefab, parent);
        window.name = string.IsNullOrEmpty(windowScheme.windowName) ? windowScheme.windowPrefab.name : windowScheme.windowName;

        InterfaceElement element = window.GetComponent<InterfaceElement>();
        m_openInterfaces.Add(element);
        return element;
    }

    /// <summary>
    /// Opens the dialogue box window on the front layer.
    /// </summary>
    public DialogueBoxVM CreateDialogueBox()
    {
        return CreateNewInterface(m_dialogueBoxWindowScheme).gameObject.GetComponentInChildren<DialogueBoxVM>();
    }
}
