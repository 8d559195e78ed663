using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using Wellatec.Core.Audio;

namespace Wellatec.Core.UI.Tutorials
{
    /// <summary>
    /// The TutorialStepViewModel class used for handling the tutorial when a tutorial step is being shown
    /// </summary>
    [Binding]
    public class TutorialStepViewModel : RotationEnabledViewModel
    {
        /// <summary>
        /// Gap in canvas units kept between the text box and the cut-out, and between the text box
        /// and the canvas sides.
        /// </summary>
        private const float TextFieldPadding = 50f;

        #region Members

        /// <summary>
        /// Canvas size scaled for the current orientation. Text placement treats the canvas as
        /// centred on the origin, so its edges are at plus or minus half this size.
        /// </summary>
        private Rect m_scaledCanvasResolution;
        private TutorialStep m_tutorialStep;

        /// <summary>
        /// Used for the tutorial class to proceed the tutorial step when the user has pressed the continue(forward) button.
        /// </summary>
        public Action onPressForwardAction;
        /// <summary>
        /// Used for the tutorial class to go back a tutorial when a user has pressed the back(previous) button.
        /// </summary>
        public Action onPressBackAction;
        /// <summary>
        /// Used for the tutorial class to end the tutorial when the user has exited(Either way).
        /// </summary>
        public Action onPressExitAction;

        enum HorizontalTextAlignment { e_left, e_centre, e_right }
        enum VerticalTextAlignment { e_top, e_middle, e_bottom }

        #region Properties

        [Binding]
        public string tutorialMessage { get => m_tutorialMessage; private set { m_tutorialMessage = value; OnPropertyChanged("tutorialMessage"); } }
        [Binding]
        public string triggerPromptMessage { get => m_triggerPromptMessage; private set { m_triggerPromptMessage = value; OnPropertyChanged("triggerPromptMessage"); } }
        [Binding]
        public string progressText { get => m_progressText; private set { m_progressText = value; OnPropertyChanged("progressText"); } }
        [Binding]
        public bool isAwaitingTrigger { get => m_isAwaitingTrigger; private set { m_isAwaitingTrigger = value; OnPropertyChanged("isAwaitingTrigger"); } }
        [Binding]
        public bool showBackButton { get => m_showBackButton; private set { m_showBackButton = value; OnPropertyChanged("showBackButton"); } }
        private float CanvasHeight { get => m_scaledCanvasResolution.height; }
        private float CanvasWidth { get => m_scaledCanvasResolution.width; }

        private HorizontalTextAlignment m_horizontalAlignment;
        private VerticalTextAlignment m_verticalAlignment;

        #endregion

        #region Serialized Fields

        [SerializeField] RectTransform m_cutoutRectTransform;
        [SerializeField] Image m_cutoutImageComponent;
        [SerializeField] Sprite m_circleCutoutImageMask;
        [SerializeField] Sprite m_roundedSquareCutoutImageMask;
        [SerializeField] RectTransform m_textRectTransform;

        #endregion

        #region Other

        private GameObject m_replicatedTextField;
        private RotationEnabledViewModel m_parentVM;
        private Shadow m_fallbackShadow;

        private string m_tutorialMessage;
        private string m_triggerPromptMessage;
        private string m_progressText;

        private bool m_isAwaitingTrigger;
        private bool m_showBackButton;

        #endregion

        #endregion

        /// <summary>
        /// Sets up the current tutorial step ui elements
        /// </summary>
        /// <param name="_tutorialStep">The current tutorial step details</param>
        /// <param name="_stepIndex">The current index of the total tutorial steps</param>
        /// <param name="_totalSteps">The total amount of tutorial steps</param>
        public void Setup(TutorialStep _tutorialStep, int _stepIndex, int _totalSteps, RotationEnabledViewModel _parentVM = null)
        {
            //Either lock the orientation of the tutorial, or sync it with a parent view model.
            if (_parentVM == null)
            {
                // Without a parent view model the step window keeps a fixed orientation. With one,
                // it follows the parent's rotation until OnDestroy unsyncs it.
                SetOrientationLock(true);
            }
            else
            {
                m_parentVM = _parentVM;
                SyncOrientationWithViewModel(m_parentVM);
            }

            if (_stepIndex == 0)
            {
                // The first step waits one frame, presumably so the layout of the new window and
                // its target can settle before positions and sizes are read.
                StartCoroutine(WaitBeforeInitialiseCoroutine(_tutorialStep, _stepIndex, _totalSteps));
            }
            else
            {
                Initialise(_tutorialStep, _stepIndex, _totalSteps);
            }
        }

        private void Initialise(TutorialStep _tutorialStep, int _stepIndex, int _totalSteps)
        {
            //Frees the reference of the text field if its already in the scene
            if (m_replicatedTextField != null)
            {
                // A cloned manual text field from the previous step is removed so that only one is
                // ever shown.
                Destroy(m_replicatedTextField);
            }

            m_tutorialStep = _tutorialStep;

            //PERCENTAGE SCALED UI ELEMENTS:
            m_scaledCanvasResolution = InterfaceFactory.screenOrientation == ScreenOrientation.Portrait
                ? InterfaceFactory.ScaledPortraitCanvasRect
                : InterfaceFactory.ScaledLandscapeCanvasRect;

            //SETUP THE UI ELEMENTS:
            //Back button hiding on the first tutorial step
            if (_stepIndex == 0)
            {
                showBackButton = false;
            }
            else
            {
                showBackButton = true;
            }

            tutorialMessage = m_tutorialStep.tutorialStepText;
            // Step index is zero-based, so index 2 of 5 shows "3/5".
            progressText = string.Format("{0}/{1}", _stepIndex + 1, _totalSteps);
            // While awaiting a trigger, OnPressForward does nothing. Only
            // SetTutorialStepCompletionByName can move the tutorial on.
            isAwaitingTrigger = _tutorialStep.stepIterationType == TutorialStepIterationType.e_awaitTrigger;
            triggerPromptMessage = _tutorialStep.tutorialStepTriggerPrompt;

            //Handling the main cutout rect transform positioning width, height
            if (isLandscapeLeftOrientation || isLandscapeRightOrientation)
            {
                Rect rect = m_cutoutRectTransform.rect;
                rect.Set(m_tutorialStep.target.rect.y, m_tutorialStep.target.rect.x, m_tutorialStep.target.rect.height, m_tutorialStep.target.rect.width);
                // In landscape the step window is rotated a quarter turn relative to the target,
                // so the target's height becomes the cut-out's width and its width becomes the
                // cut-out's height.
                m_cutoutRectTransform.sizeDelta = new Vector2(m_tutorialStep.target.rect.height + m_tutorialStep.paddingAmount * 2,
                    m_tutorialStep.target.rect.width + m_tutorialStep.paddingAmount * 2);
            }
            else
            {
                Rect rect = m_cutoutRectTransform.rect;
                rect.Set(m_tutorialStep.target.rect.x, m_tutorialStep.target.rect.y, m_tutorialStep.target.rect.width, m_tutorialStep.target.rect.height);
                m_cutoutRectTransform.sizeDelta = new Vector2(m_tutorialStep.target.rect.width + m_tutorialStep.paddingAmount * 2,
                    m_tutorialStep.target.rect.height + m_tutorialStep.paddingAmount * 2);
            }
            // Uses world position, which stays correct even though the cut-out and the target have
            // different parents.
            m_cutoutRectTransform.position = m_tutorialStep.target.position;

            //Apply the appropriate mask type
            switch (m_tutorialStep.maskType)
            {
                case TutorialStepMaskType.e_circle:
                    m_cutoutImageComponent.sprite = m_circleCutoutImageMask;
                    // preserveAspect stops the circle sprite being stretched into an ellipse over
                    // a non-square cut-out.
                    m_cutoutImageComponent.preserveAspect = true;
                    m_cutoutImageComponent.type = Image.Type.Simple;
                    break;
                case TutorialStepMaskType.e_copy:
                    Image objectImageComponent = _tutorialStep.target.GetComponent<Image>();
                    // If the target has no Image, the cut-out keeps the sprite and settings left
                    // from the previous step.
                    if (objectImageComponent != null)
                    {
                        m_cutoutImageComponent.sprite = objectImageComponent.sprite;
                        m_cutoutImageComponent.preserveAspect = objectImageComponent.preserveAspect;
                        m_cutoutImageComponent.type = Image.Type.Simple;
                    }
                    break;
                case TutorialStepMaskType.e_rounded_square:
                    m_cutoutImageComponent.sprite = m_roundedSquareCutoutImageMask;
                    // Sliced keeps the rounded corners at a fixed size however the cut-out is
                    // stretched.
                    m_cutoutImageComponent.type = Image.Type.Sliced;
                    m_cutoutImageComponent.preserveAspect = false;
                    break;
                case TutorialStepMaskType.e_square:
                    m_cutoutImageComponent.sprite = null;
                    m_cutoutImageComponent.preserveAspect = false;
                    m_cutoutImageComponent.type = Image.Type.Simple;
                    break;
            }

            //Create the text field if the user wants to dynamically position or use a custom prefab
            if (m_tutorialStep.textFormattingType == TutorialStepTextFormattingType.e_automatic)
            {
                PositionTextField(m_textRectTransform, m_cutoutRectTransform);
            }
            else
            {
                m_replicatedTextField = CreateReplicaTextField(m_tutorialStep.manualTextFieldReference, this.transform as RectTransform);
            }

            //Call setup events for this tutorial step.
            m_tutorialStep.onShowStepEvent?.Invoke();
        }

        private IEnumerator WaitBeforeInitialiseCoroutine(TutorialStep _tutorialStep, int _stepIndex, int _totalSteps)
        {
            // Hides every child except the last one for one frame, then shows them again. The last
            // child is the only one that stays visible.
            for (int i = 0; i < transform.childCount - 1; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            yield return null;
            for (int i = 0; i < transform.childCount - 1; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            Initialise( _tutorialStep,  _stepIndex,  _totalSteps);
        }

        /// <summary>
        /// Triggered when the user clicks on the back button and for the tutorial class to proceed with going back a tutorial step.
        /// </summary>
        [Binding]
        public void OnPressBack()
        {
            onPressBackAction?.Invoke();
        }

        /// <summary>
        /// Triggered when the user clicks on the forward button and for the tutorial class to proceed with going to the next tutorial step.
        /// </summary>
        [Binding]
        public void OnPressForward()
        {
            // Forward only advances tapThrough steps. Steps with any other iteration type ignore
            // the button.
            if (m_tutorialStep.stepIterationType == TutorialStepIterationType.e_tapThrough)
            {
                onPressForwardAction?.Invoke();
            }
        }

        /// <summary>
        /// Triggered when the user clicks on the exit button and for the tutorial class to proceed with ending the tutorial.
        /// </summary>
        [Binding]
        public void Exit()
        {
            // The tutorial's exit handler runs before the delegates are cleared. Clearing them
            // means a later button press cannot reach the tutorial once the window is closing.
            onPressExitAction?.Invoke();
            UIAudioController.Instance?.PlayUISound(UISounds.e_end, true);
            onPressForwardAction = null;
            onPressBackAction = null;
            onPressExitAction = null;
            interfaceElement.CloseWindow();
        }

        #region Tutorial References

        /// <summary>
        /// Tries, in this order: above the cut-out, below it, to its right, to its left, and a
        /// shadowed fallback. The choice is written back as anchored position and size.
        /// </summary>
        private void PositionTextField(RectTransform _textFieldTransform, RectTransform _targetObjectTransform)
        {
            _textFieldTransform.gameObject.SetActive(true);
            Text textComponent = _textFieldTransform.GetComponentInChildren<Text>();

            //Determine text box size:
            Rect textRect = new Rect(_targetObjectTransform.anchoredPosition.x,
                0,
                _textFieldTransform.rect.width,
                _textFieldTransform.rect.height);

            float position_y = _targetObjectTransform.anchoredPosition.y;
            float position_x = _targetObjectTransform.anchoredPosition.x;

            float textWidthHalf = textRect.width / 2;
            float textHeightHalf = _textFieldTransform.rect.height / 2;

            float targetHeightHalf = _targetObjectTransform.rect.height / 2;
            float targetWidthHalf = _targetObjectTransform.rect.width / 2;

            float canvasWidthHalf = CanvasWidth / 2;

            bool fitsTop = false;
            bool fitsBottom = false;

            if (isLandscapeLeftOrientation || isLandscapeRightOrientation)
            {
                // In landscape the vertical room is measured along the canvas width and the text
                // box's width, because the view is rotated.
                fitsTop = position_y + _targetObjectTransform.rect.width / 2 + (TextFieldPadding + textRect.width) < ((CanvasWidth / 2) - m_tutorialStep.paddingAmount);
                fitsBottom = position_y - _targetObjectTransform.rect.width / 2 - (TextFieldPadding + textRect.width) > m_tutorialStep.paddingAmount - (CanvasWidth / 2);
            }
            else
            {
                // Example: canvas height 1920, target at y 700 with height 100, text height 200,
                // padding 10. Then 700 + 50 + 50 + 200 = 1000 is not below 950, so the text does
                // not fit on top.
                fitsTop = position_y + _targetObjectTransform.rect.height / 2 + (TextFieldPadding + textRect.height) < ((CanvasHeight / 2) - m_tutorialStep.paddingAmount);
                fitsBottom = position_y - _targetObjectTransform.rect.height / 2 - (TextFieldPadding + textRect.height) > m_tutorialStep.paddingAmount - (CanvasHeight / 2);
            }

            // Only the fallback below adds a shadow, so one left by an earlier step goes.
            if (m_fallbackShadow != null)
            {
                Destroy(m_fallbackShadow);
            }

            //Handling text box position:
            if (fitsTop || fitsBottom)
            {
                // Top is preferred when both top and bottom fit.
                if (fitsTop)
                {
                    textRect.y = position_y + targetHeightHalf + TextFieldPadding + textHeightHalf;
                }
                else if (fitsBottom)
                {
                    textRect.y = position_y - targetHeightHalf - TextFieldPadding - textHeightHalf;
                }

                // Clamps x so the text box keeps TextFieldPadding from the left or right side of
                // the canvas.
                if (position_x - TextFieldPadding - textWidthHalf < TextFieldPadding - canvasWidthHalf)
                {
                    textRect.x = -(canvasWidthHalf - TextFieldPadding) + textWidthHalf;
                }
                else if (position_x + textWidthHalf > canvasWidthHalf - TextFieldPadding)
                {
                    textRect.x = (canvasWidthHalf - TextFieldPadding) - textWidthHalf;
                }
                // Alignment depends on which side of the cut-out the text ended up, so the text
                // lines up next to the highlighted element.
                textComponent.alignment = GetAppropriateTextAlignment(textRect.position, _targetObjectTransform.anchoredPosition);
            }
            //Text box cannot fit ot the top or bottom then try fitting to the right with full height on the text field.
            else if (position_x + targetWidthHalf + TextFieldPadding + textRect.width < canvasWidthHalf - TextFieldPadding)
            {
                textRect.x = position_x + targetWidthHalf + TextFieldPadding + textWidthHalf;
                textRect.y = position_y;
                textComponent.alignment = TextAnchor.LowerLeft;
            }
            //Text box cannot fit to the right then try fitting to the left with full height on the text field.
            else if (position_x - targetWidthHalf - TextFieldPadding - textRect.width > -(canvasWidthHalf - TextFieldPadding))
            {
                textRect.x = position_x - targetWidthHalf - TextFieldPadding - textWidthHalf;
                textRect.y = position_y;
                textComponent.alignment = TextAnchor.LowerRight;
            }
            //Fallback text box position: Bottom of the screen and top of the window(apply shadow for readibility).
            else
            {
                // Used when no side has room. This places the text relative to the target even
                // though it may overlap it, which is why a shadow is added.
                textRect.y = position_y - targetHeightHalf + (TextFieldPadding + _textFieldTransform.rect.height);

                //Stop the text overlapping the button
                var shadow = m_fallbackShadow = textComponent.gameObject.AddComponent<Shadow>();
                shadow.effectColor = new Color(0, 0, 0, 0.75f);
                shadow.effectDistance = new Vector2(5, 5);
                textComponent.alignment = TextAnchor.LowerCenter;
            }
            _textFieldTransform.anchoredPosition = new Vector2(textRect.x, textRect.y);
            _textFieldTransform.sizeDelta = new Vector2(textRect.width, textRect.height);
        }

        private TextAnchor GetAppropriateTextAlignment(Vector2 _textPosition, Vector2 _cutoutPosition)
        {
            // A dead zone of 1 unit counts near-equal coordinates as centred or middle, so small
            // float differences do not flip the alignment.
            if (_textPosition.x > _cutoutPosition.x + 1)
            {
                m_horizontalAlignment = HorizontalTextAlignment.e_left;
            }
            else if (_textPosition.x < _cutoutPosition.x - 1)
            {
                m_horizontalAlignment = HorizontalTextAlignment.e_right;
            }
            else
            {
                m_horizontalAlignment = HorizontalTextAlignment.e_centre;
            }

            if (_textPosition.y > _cutoutPosition.y + 1)
            {
                // Text above the cut-out is bottom-aligned and text below it is top-aligned, so
                // the text sits against the highlighted element.
                m_verticalAlignment = VerticalTextAlignment.e_bottom;
            }
            else if (_textPosition.y < _cutoutPosition.y - 1)
            {
                m_verticalAlignment = VerticalTextAlignment.e_top;
            }
            else
            {
                m_verticalAlignment = VerticalTextAlignment.e_middle;
            }

            switch (m_horizontalAlignment)
            {
                case HorizontalTextAlignment.e_left:
                    switch (m_verticalAlignment)
                    {
                        case VerticalTextAlignment.e_bottom:
                            return TextAnchor.LowerLeft;
                        case VerticalTextAlignment.e_middle:
                            return TextAnchor.MiddleLeft;
                        case VerticalTextAlignment.e_top:
                            return TextAnchor.UpperLeft;
                        default:
                            break;
                    }
                    break;
                case HorizontalTextAlignment.e_centre:
                    switch (m_verticalAlignment)
                    {
                        case VerticalTextAlignment.e_bottom:
                            return TextAnchor.LowerCenter;
                        case VerticalTextAlignment.e_middle:
                            return TextAnchor.MiddleCenter;
                        case VerticalTextAlignment.e_top:
                            return TextAnchor.UpperCenter;
                        default:
                            break;
                    }
                    break;
                case HorizontalTextAlignment.e_right:
                    switch (m_verticalAlignment)
                    {
                        case VerticalTextAlignment.e_bottom:
                            return TextAnchor.LowerRight;
                        case VerticalTextAlignment.e_middle:
                            return TextAnchor.MiddleRight;
                        case VerticalTextAlignment.e_top:
                            return TextAnchor.UpperRight;
                        default:
                            break;
                    }
                    break;
            }
            // Reached only if the alignment enums hold a value other than those listed.
            return TextAnchor.MiddleCenter;
        }

        private GameObject CreateReplicaTextField(GameObject _textFieldObject, RectTransform _parentTransform)
        {
            // Hides the automatic text box so it does not show together with the custom copy.
            m_textRectTransform.gameObject.SetActive(false);
            GameObject replicatedTextField = Instantiate(_textFieldObject, _parentTransform);
            replicatedTextField.SetActive(true);
            return replicatedTextField;
        }

        #endregion

        private void OnDestroy()
        {
            if (m_parentVM != null)
            {
                // Releases the orientation sync set up in Setup, so the parent view model stops
                // driving this destroyed window.
                UnsyncOrientationFromViewModel(m_parentVM);
            }
        }
    }
}
