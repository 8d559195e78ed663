/*
 * Each physics step moves the camera along world y by the negative of the last value given to
 * AssignYPosition. A step is skipped when it would leave the lower-to-upper limit range. Limits
 * are ignored if m_ignoreLimits is set, or if both limits are still zero at Start.
 */
using UnityEngine;

public class YAxisCameraMovement : MonoBehaviour
{
    [Header("Limit Parameters")]
    [SerializeField]
    [Tooltip("Whether or not the camera should ignore it's assigned limits.")]
    bool m_ignoreLimits;

    [SerializeField]
    [Tooltip("The lower limit that this camera is allowed to move on the y-axis")]
    float m_lowerLimit;

    [SerializeField]
    [Tooltip("The upper limit that this camera is allowed to move on the y-axis.")]
    float m_upperLimit;

    /// <summary>
    /// The y position this Camera should transform to.
    /// </summary>
    float m_yPosition;

    void Start()
    {
        // Two zero limits would block every step except one landing exactly on y = 0.
        if (m_upperLimit == 0 && m_lowerLimit == 0)
        {
            Debug.LogWarning("YAxisCameraMovement: Upper and lower limit parameters have not been changed from 0. Ignoring limits by default.");
            m_ignoreLimits = true;
        }
    }

    public void AssignYPosition(float _yPosition)
    {
        // The value persists, so it keeps being applied every FixedUpdate until reassigned.
        m_yPosition = _yPosition;
    }

    void FixedUpdate()
    {
        MoveOnYAxis();
    }

    /// <summary>
    /// Moves the Camera's y transform toward the users y touch value.
    /// </summary>
    void MoveOnYAxis()
    {
        // Checks the would-be position: at y = 4 with a value of -2 and an upper limit of 5, 4 + 2
        // = 6 is over the limit, so the whole step is skipped rather than clamped.
        if (!m_ignoreLimits && (transform.position.y + -m_yPosition > m_upperLimit || transform.position.y + -m_yPosition < m_lowerLimit))
        {
            return;
        }
        transform.Translate(new Vector3(0f, -m_yPosition, 0f), Space.World);
    }
}
