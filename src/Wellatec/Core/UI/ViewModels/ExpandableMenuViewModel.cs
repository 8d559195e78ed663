/*
 * Collapses and expands a header-and-body panel. Its layout height is the header height, plus the
 * body height when open; the body object is shown or hidden to match, and the parent
 * SetContentSize is asked to resize. Start applies the inspector's starting state, and each header
 * press toggles it.
 */
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.ViewModels
{
    [Binding]
    public class ExpandableMenuViewModel : MonoBehaviourViewModel
    {
        [Tooltip ( "Defines whether this ExpandableMenu will begin expanded or collapsed" )]
        [SerializeField] private bool m_startExpanded = false;
        [Tooltip ( "The RectTransform for the Header object" )]
        [SerializeField] private RectTransform m_headerRect;
        [Tooltip("The RectTransform of the Body object (which is hidden when the Expandable Menu is collapsed)")]
        [SerializeField] private RectTransform m_bodyRect;

        private SetContentSize m_parentContentFitter;
        private UnityEngine.UI.LayoutElement m_layoutElement;

        private bool m_isExpanded;

        [Binding]
        public bool isExpanded
        {
            get { return m_isExpanded; }
            private set
            {
                m_isExpanded = value;
                OnPropertyChanged(nameof(isExpanded));
            }
        }

        public void Start ()
        {
            // GetComponentInParent also checks this object itself. SetState needs both components
            // found here, so it cannot run before Start.
            m_parentContentFitter = GetComponentInParent<SetContentSize>();
            m_layoutElement = GetComponent<UnityEngine.UI.LayoutElement>();
            SetState(m_startExpanded);
        }

		[Binding]
		public void OnPressHeader ()
        {
            SetState(!isExpanded);
        }

        private void SetState (bool _expanded)
        {
            // Example: a header of 40 and a body of 120 give 160 when open and 40 when closed.
            m_layoutElement.preferredHeight = m_headerRect.rect.height + (_expanded ? m_bodyRect.rect.height : 0);
            m_parentContentFitter.Resize();
            m_bodyRect.gameObject.SetActive(_expanded);
            isExpanded = _expanded;
        }
    }
}
