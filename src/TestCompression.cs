/*
 * A MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class TestCompression : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
