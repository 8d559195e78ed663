namespace Wellatec.Core.UI.Tutorials
{
    /// <summary>
    /// Shape of the cut-out over a tutorial step's target; e_copy uses the target's own sprite.
    /// </summary>
    public enum TutorialStepMaskType
    {
        e_square,
        e_circle,
        e_rounded_square,
        e_copy
    }

    /// <summary>
    /// How a tutorial step moves on: by the forward button, or by a named trigger.
    /// </summary>
    public enum TutorialStepIterationType
    {
        e_tapThrough,
        e_awaitTrigger
    }

    /// <summary>
    /// Whether the step text is placed automatically or taken from a manual text field.
    /// </summary>
    public enum TutorialStepTextFormattingType
    {
        e_automatic,
        e_manual
    }
}
