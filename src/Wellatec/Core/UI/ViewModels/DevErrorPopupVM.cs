/*
 * Shows a developer error message and closes its window when the close button is pressed. Setup
 * sets the text, which notifies bound views.
 */
using UnityEngine;
using UnityEngine.Events;
using Evleren.Core;
using Wellatec.Core.Audio;

using UnityWeld.Binding;
using Sirenix.OdinInspector;

namespace Wellatec.Core.UI.ViewModels
{
	[Binding]
	public class DevErrorPopupVM : MonoBehaviourViewModel
	{
		private string m_errorText = string.Empty;
        [Binding]
		public string errorText
        {
			get { return m_errorText; }
			set
			{
				m_errorText = value;
				OnPropertyChanged(nameof(errorText));
			}
		}

		[Binding]
		public void OnCloseButtonPressed()
		{
			interfaceElement.CloseWindow();
		}

		/// <summary>
		/// Can be called again to replace the message in place.
		/// </summary>
		public void Setup ( string _errorText )
        {
			errorText = _errorText;
        }
	}
}
