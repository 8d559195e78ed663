/*
 * A base class for view models that live on GameObjects, exposing bindable loading, editor and
 * debug-build flags with change notifications. Unity's lifecycle messages are handled here and
 * forwarded to protected virtual hooks. Awake fills in the debug-build flag and the nearest
 * InterfaceElement before the subclass hook runs.
 */
using System.ComponentModel;
using UnityEngine;
using UnityWeld.Binding;

public abstract class MonoBehaviourViewModel : MonoBehaviour, INotifyPropertyChanged
{
    public InterfaceElement interfaceElement { get; private set; }

    private bool m_isLoading = false;
    private bool m_isEditor = false;
    private bool m_isDevBuild = false;

    [Binding]
    public bool isLoading
        { get { return m_isLoading; } set { m_isLoading = value; OnPropertyChanged(nameof(isLoading)); } }

    [Binding]
    public bool isEditor
        { get { return m_isEditor; } set { m_isEditor = value; OnPropertyChanged(nameof(isEditor)); } }

    [Binding]
    public bool isDevBuild
        { get { return m_isDevBuild; } set { m_isDevBuild = value; OnPropertyChanged(nameof(isDevBuild)); } }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string _propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_propertyName));
    }

    void Awake()
    {
        // This assignment goes through the property, so listeners already attached at Awake get a
        // change notification.
        isDevBuild = Debug.isDebugBuild;
        // Searches this GameObject and then its ancestors; the result is null if none carries an
        // InterfaceElement.
        interfaceElement = GetComponentInParent<InterfaceElement>();
        // Runs last, so subclass setup can already rely on interfaceElement and isDevBuild.
        OnUnityAwake();
    }

    void Start()
    {
        OnUnityStart();
    }

    void OnEnable()
    {
        OnUnityEnable();
    }

    void OnDisable()
    {
        OnUnityDisable();
    }

    void OnDestroy()
    {
        OnUnityDestroy();
    }

    /// <summary>
    /// Subclasses override these hooks instead of declaring their own Awake, Start and the rest,
    /// which would hide the base handlers.
    /// </summary>
    protected virtual void OnUnityAwake() { }
    protected virtual void OnUnityStart() { }
    protected virtual void OnUnityEnable() { }
    protected virtual void OnUnityDisable() { }
    protected virtual void OnUnityDestroy() { }
}
