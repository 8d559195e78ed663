/*
 * Base for list rows with a label, a divider flag and a selection flag, each of which notifies
 * bound views when it changes. Only subclasses can set the label and the divider flag, while
 * selection is public, and OnPressButton does nothing unless overridden.
 */
using UnityWeld.Binding;

namespace Wellatec.Core.UI.ViewModels
{
	public abstract class ListElementViewModel : InstancedViewModel
	{
		private string m_label;
        [Binding]
		public string label
		{
			get { return m_label; }
			protected set { m_label = value;
				OnPropertyChanged(nameof(label)); }
		}

		private bool m_isDivider;
		[Binding]
		public bool isDivider
		{
			get { return m_isDivider; }
			protected set { m_isDivider = value;
				OnPropertyChanged(nameof(isDivider)); }
		}

		private bool m_isSelected;
        [Binding]
		public bool isSelected
		{
			get { return m_isSelected; }
			set { m_isSelected = value;
				OnPropertyChanged(nameof(isSelected)); }
		}

		public virtual void OnPressButton()
		{ }
	}
}
