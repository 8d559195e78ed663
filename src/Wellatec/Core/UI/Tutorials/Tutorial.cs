using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Wellatec.Core.Audio;
using Wellatec.Core.Analytics;
using Wellatec.Ardent.CK;

namespace Wellatec.Core.UI.Tutorials
{
    /// <summary>
    /// The Tutorial class containing the core tutorial logic, including the list of steps, and callback functions when events have finished.
    /// This class utilises the InterfaceFactory to ensure the tutorial steps are rendered on top, either in portrait or landscape.
    /// </summary>
    public class Tutorial : MonoBehaviour
    {
        /// <summary>
        /// Supplies the portrait and landscape step window schemes that ShowStep picks between.
        /// </summary>
        [SerializeField] private TutorialConfiguration m_tutorialConfiguration;

        [Tooltip("Used for identifying which tutorial was activated in analytics")]
        [SerializeField] string m_tutorialName = string.Empty;

        [Header("Tutorial Steps:")]
        [HideInInspector]
        public List<TutorialStep> tutorialSteps = new List<TutorialStep>();

        /// <summary>
        /// The working list for one run. It holds only the steps whose target was active when the
        /// tutorial began, so step indices and the "n/total" progress refer to this list and not to
        /// tutorialSteps.
        /// </summary>
        private List<TutorialStep> m_copiedTutorialSteps = new List<TutorialStep>();
        private TutorialStepViewModel m_tutorialViewModelInstance;

        private int m_currentStepIndex;

        [SerializeField] private UnityEvent m_onBeginTutorialEvent;
        [SerializeField] private UnityEvent m_onEndTutorialEvent;

        /// <summary>
        /// Synchronises a VM's orientation-lock. When the orientation lock is active the tutorial would not new rotate so the tutorial text and windows
        /// will not rotate.
        /// Used exclusively for tutorials a user will see before they go to the landing page(Since this scene when a user goes to the landing page).
        /// </summary>
        [SerializeField] private RotationEnabledViewModel m_syncRotationVM;

        /// <summary>
        /// Starts the tutorial and sets up the current tutorial step to be completed in accordance with the trigger method
        /// (action, object activation, manual trigger or on screen tap).
        /// </summary>
        /// <exception cref="System.Exception">Thrown if there are no tutorial steps assigned to the tutorial</exception>
        public void BeginTutorial()
        {
            // This check runs before inactive targets are filtered out, so it only guards against
            // an empty tutorialSteps list.
            if (tutorialSteps.Count == 0)
            {
                throw new System.Exception("Tutorial: There are not tutorial steps assigned to this tutorial!");
            }
            m_copiedTutorialSteps.Clear();
            foreach (TutorialStep step in tutorialSteps)
            {
                // Resets every step, including skipped ones, so a tutorial that is started again
                // does not carry old completion flags.
                step.completed = false;
                // A step whose target GameObject is inactive is left out of this run, and later
                // steps move down to fill its index.
                if (step.target.gameObject.activeSelf)
                {
                    m_copiedTutorialSteps.Add(step);
                }
            }
            // With every target hidden there is no step to show.
            if (m_copiedTutorialSteps.Count == 0)
            {
                return;
            }
            m_onBeginTutorialEvent?.Invoke();
            m_currentStepIndex = 0;

            UIAudioController.Instance?.PlayUISound(UISounds.e_start, true);

            // ShowStep runs before the start is logged, so the first step is already set up when
            // analytics records it.
            ShowStep();

            AnalyticsAccessor.LogStartTutorial(m_tutorialName, false);
        }

        /// <summary>
        /// Sets the completion of a current tutorial step where a tutorial is awaiting a call prompt externally instead of the user clicking or tapping 
        /// on the screen.
        /// </summary>
        /// <param name="_name">The name of the game object!</param>
        /// <param name="_completed">Should the tutorial step be set as complete.</param>
        public void SetTutorialStepCompletionByName(string _name, bool _completed)
        {
            // Find returns the first step with a matching trigger name, so trigger names should be
            // unique within one tutorial.
            TutorialStep currentStep = m_copiedTutorialSteps.Find((TutorialStep step) => { return step.tutorialStepTriggerName == _name; });
            if (currentStep != null)
            {
                currentStep.completed = _completed;
                // Only completing the current step moves the tutorial on. Marking a later step, or
                // clearing a flag, only records the value.
                if (m_copiedTutorialSteps[m_currentStepIndex] == currentStep && currentStep.completed)
                {
                    GoToNextTutorialStep();
                }
            }
            else
            {
                Debug.Log("The corresponding tutorialStep for the given name " + _name + " could not be found!");
            }
        }

        /// <summary>
        /// Goes to the next tutorial step if possible and ends the tutorial if its the last step.
        /// </summary>
        private void GoToNextTutorialStep()
        {
            // On the last step the tutorial ends instead of advancing, and that final step is not
            // marked completed here.
            if (m_currentStepIndex == m_copiedTutorialSteps.Count - 1)
            {
                AnalyticsAccessor.LogTutorialComplete(m_tutorialName);
                m_tutorialViewModelInstance?.Exit();
            }
            else
            {
                m_copiedTutorialSteps[m_currentStepIndex].completed = true;
                m_currentStepIndex++;
                ShowStep();
            }
        }

        /// <summary>
        /// Goes to the last tutorial step if possible and ends the tutorial if its the first step.
        /// </summary>
        private void GoToPreviousTutorialStep()
        {
            // Pressing back on the first step closes the tutorial instead of moving to index -1.
            if (m_currentStepIndex == 0)
            {
                m_tutorialViewModelInstance?.Exit();
                return;
            }
            m_copiedTutorialSteps[m_currentStepIndex].completed = false;
            m_currentStepIndex--;
            ShowStep();
        }

        /// <summary>
        /// Shows the new tutorial step using the WindowScheme given in the tutorial configuration.
        /// </summary>
        private void ShowStep()
        {
            // The step window is created once per tutorial and reused for later steps, so portrait
            // or landscape is chosen only when the first step is shown.
            if (m_tutorialViewModelInstance == null)
            {
                WindowScheme scheme = InterfaceFactory.screenOrientation == ScreenOrientation.Portrait ? m_tutorialConfiguration.tutorialStepWindowSchemePortrait : m_tutorialConfiguration.tutorialStepWindowSchemeLandscape;

                m_tutorialViewModelInstance = InterfaceFactory.Instance.CreateNewInterface(windowScheme: scheme).monoBehaviourViewModel as TutorialStepViewModel;
                // These handlers connect the window's buttons back to this tutorial. Exit on the
                // view model clears them when the window closes.
                m_tutorialViewModelInstance.onPressForwardAction += GoToNextTutorialStep;
                m_tutorialViewModelInstance.onPressBackAction += GoToPreviousTutorialStep;
                m_tutorialViewModelInstance.onPressExitAction += () => {
                    m_onEndTutorialEvent?.Invoke();
                };
            }
            // Step 0 is set up after a one-frame delay, and every other step is set up at once.
            m_tutorialViewModelInstance.Setup(m_copiedTutorialSteps[m_currentStepIndex], m_currentStepIndex, m_copiedTutorialSteps.Count, m_syncRotationVM);
        }
    }
}
