using UnityEngine;

/// <summary>
/// Holds the object pools of a session: each pool is a child of this object, with its pooled objects under it.
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    /// <summary>
    /// Destroys every pool and the objects pooled in it.
    /// </summary>
    public void RemoveAllPools()
    {
        foreach (Transform pool in transform)
        {
            Destroy(pool.gameObject);
        }
    }
}
