/*
 * Smooths the camera's tracked pose by averaging its most recent positions and rotations, and
 * lengthens the averaging window when the camera has moved far across it. Each OnTrackablesUpdated
 * call pushes the current transform into two queues that are kept the same length and recomputes
 * the smoothed pose. LateUpdate then writes that pose back over the transform. Start must run
 * first, because it creates both queues and sets the starting window size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ARCameraSmoothing : MonoBehaviour
{
    public int minSmoothingFrames = 3;
    public int maxSmoothingFrames = 10;
    public int distanceBeforeSmoothing = 5;

    /// <summary>
    /// Current window length in frames. It starts at minSmoothingFrames and changes only when the
    /// camera has moved at least distanceBeforeSmoothing.
    /// </summary>
    int m_smoothingFrames;

    Quaternion smoothedRotation;

    Vector3 smoothedPosition;

    Queue<Quaternion> rotations;

    Queue<Vector3> positions;

    public void OnInitialized()
    {
    }

    public void OnTrackablesUpdated()
    {

        if (positions.Count > 0)
        {
            // Measures distance from the oldest queued position, so it covers the camera's travel
            // across the whole window, not just the last frame.
            float distance = (transform.position - positions.Peek()).magnitude;

            if (distance >= distanceBeforeSmoothing)
            {
                // Mathf.Lerp clamps its factor to 0..1, so the result stays between the two
                // limits. Example with the defaults 3, 10 and 5: a distance of 8 gives 3/7, then 3
                // + 7 × 3/7 = 6, which rounds to 6 frames. A distance of 12 or more gives 10
                // frames.
                m_smoothingFrames =
                Mathf.RoundToInt(Mathf.Lerp(minSmoothingFrames, maxSmoothingFrames,
                (distance - distanceBeforeSmoothing) / (maxSmoothingFrames - minSmoothingFrames) ));
            }
        }

        // Drops one oldest entry from each queue before adding, so the queues grow by one per call
        // until they reach the window size.
        if (rotations.Count >= m_smoothingFrames)
        {
            rotations.Dequeue();
            positions.Dequeue();
        }
        rotations.Enqueue(transform.rotation);

        positions.Enqueue(transform.position);

        Vector4 cumulativeRotation = Vector4.zero;

        foreach (var rotation in rotations)
        {
            // Accumulates into cumulativeRotation by reference, passing the oldest rotation and
            // the queue count. The resulting four components become the smoothed quaternion below.
            Math3d.AverageQuaternion(ref cumulativeRotation, rotation, rotations.Peek(), rotations.Count);
        }

        Vector3 cumulativePosition = Vector3.zero;

        foreach (var position in positions)
        {
            cumulativePosition += position;
        }

        // Plain arithmetic mean. The queue is never empty at this point because an entry was just
        // added.
        cumulativePosition /= positions.Count;

        smoothedRotation =
             new Quaternion(cumulativeRotation.x, cumulativeRotation.y, cumulativeRotation.z, cumulativeRotation.w);

        smoothedPosition = cumulativePosition;
    }

    void Start()
    {
        m_smoothingFrames = minSmoothingFrames;
        rotations = new Queue<Quaternion>(m_smoothingFrames);
        positions = new Queue<Vector3>(m_smoothingFrames);
    }

    public void OnDestroy()
    {
    }

    /// <summary>
    /// Overrides the tracked pose after other updates; before OnTrackablesUpdated first runs there
    /// is no smoothed pose, and the camera is left as it is.
    /// </summary>
    void LateUpdate()
    {
        if (rotations.Count == 0)
        {
            return;
        }
        transform.rotation = smoothedRotation;

        transform.position = smoothedPosition;
    }
}
