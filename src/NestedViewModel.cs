
/// <summary>
/// After the base awake setup, looks up a T on this object or an ancestor into m_parentVM, logging
/// an error when none exists.
/// </summary>
public abstract class NestedViewModel<T> : MonoBehaviourViewModel
{
    protected T m_parentVM;

    protected override void OnUnityAwake()
    {
        base.OnUnityAwake();
        m_parentVM = GetComponentInParent<T>();
        if(m_parentVM == null)
        {
            UnityEngine.Debug.LogError("NestedViewModel: The nested VM " + this.name + " is not nested in a prefab under a ViewModel of type T.");
        }
    }
}
