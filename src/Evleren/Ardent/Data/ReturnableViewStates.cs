using System.Collections.Generic;

namespace Evleren.Ardent.Data
{
    /// <summary>
    /// The approach and view variants and the interactables a stage offers for editing.
    /// </summary>
    public class ReturnableViewStates
    {
        public string stageName;
        public List<StateType> viewableApproach;
        public List<StateType> viewableView;
        public List<Interactable> viewableInteractables;
    }
}
