/*
 * Shows a text string that is passed in on one UI Text element.
 */
using UnityEngine;
using UnityEngine.UI;

public class EncountersInSessions : MonoBehaviour
{
    public Text mainText;

    public void UpdateDisplayInfo(string _info)
    {
        mainText.text = _info;
    }
}
