/*
 * Steps through a list of mask objects, showing one at a time while the tutorial holder and
 * background are visible. NextMask moves the current mask into usedMasks. When no masks remain,
 * EndTutorial hides the tutorial, shows the start button and appends the used masks back so the
 * sequence can run again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{

    public GameObject tutorialHolder;

    public GameObject startButton;

    public GameObject background;

    public List<GameObject> maskHoles = new List<GameObject>();

    List<GameObject> usedMasks = new List<GameObject>();

    public void StartTutorial()
    {
        tutorialHolder.SetActive(true);
        background.SetActive(true);
    }

    public void EndTutorial()
    {
        tutorialHolder.SetActive(false);
        startButton.SetActive(true);
        background.SetActive(false);

        //Add all used masks back to mask holes
        foreach (GameObject mask in usedMasks)
        {
            // Used masks go after any still unshown, so ending with [B, C] left and [A] used gives
            // [B, C, A].
            maskHoles.Add(mask);
        }
        //Clear used masks
        usedMasks.Clear();
        // Needs at least one mask in total, or this index on an empty list throws.
        maskHoles[0].SetActive(true);
    }

    public void NextMask()
    {
        maskHoles[0].SetActive(false);
        usedMasks.Add(maskHoles[0]);
        maskHoles.RemoveAt(0);

        if (maskHoles.Count == 0)
        {
            EndTutorial();
        }
        else
        {
            maskHoles[0].SetActive(true);
        }
    }


}
