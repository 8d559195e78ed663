/*
 * Serializable settings for one tutorial step. Each step holds the target to cut out, its mask and
 * padding, how the step advances, and its text.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wellatec.Core.UI.Tutorials
{
    [System.Serializable]
    public class TutorialStep
    {
        public RectTransform target;

        public TutorialStepMaskType maskType = TutorialStepMaskType.e_square;

        public bool usePadding = true;

        /// <summary>
        /// Added on each side, so the cutout grows by twice this value.
        /// </summary>
        public int paddingAmount = 10;

        public bool completed;

        public UnityEvent onShowStepEvent;

        public TutorialStepIterationType stepIterationType;
        public string tutorialStepTriggerName;
        public string tutorialStepTriggerPrompt;

        public TutorialStepTextFormattingType textFormattingType;
        public string tutorialStepText;
        public GameObject manualTextFieldReference;
    }
}
