/*
 * Asset created from the Create menu, holding the two step-window schemes that Tutorial chooses
 * between by screen orientation.
 */
using UnityEngine;

namespace Wellatec.Core.UI.Tutorials
{
    [CreateAssetMenu(fileName = "Tutorial Configuration", menuName = "Create Tutorial Configuration", order = 2)]
    public class TutorialConfiguration : ScriptableObject
    {
        public WindowScheme tutorialStepWindowSchemePortrait;
        public WindowScheme tutorialStepWindowSchemeLandscape;
    }
}
