/*
 * Drives a popup that copies one chosen encounter stage into the View, Reveal or Resolve list of
 * the current encounter. Setup must run first. It stores the manager, source stage, encounter and
 * type name, and labels the two copy buttons from the source's state. Each action button builds a
 * copy through CopyChosenStageData and appends it to the list picked by the source state. It then
 * asks the manager to refresh its state list, flags the encounter as unsaved and closes the
 * window.
 */
using System;
using Wellatec.Ardent.Utils;
using Evleren.Ardent;
using Evleren.Ardent.Data;
using Evleren.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
	[Binding]
	public class CopyStatePopupVM : MonoBehaviourViewModel
	{
		[Binding]
		public string firstCopyButtonText { get => m_firstCopyButtonText;
			private set
			{
				m_firstCopyButtonText = value;
				OnPropertyChanged(nameof(firstCopyButtonText));
			}
		}

		/// <summary>
		/// Starts with the labels for a View source; Setup replaces them through SetButtonText.
		/// </summary>
		private string m_firstCopyButtonText = CopyToRevealText;
		
		[Binding]
		public string secondCopyButtonText { get => m_secondCopyButtonText;
			private set
			{
				m_secondCopyButtonText = value;
				OnPropertyChanged(nameof(secondCopyButtonText));
			}
		}
		
		private string m_secondCopyButtonText = CopyToResolveText;

		private const string CopyToViewText    = "Copy to Views";
		private const string CopyToRevealText  = "Copy to Reveal";
		private const string CopyToResolveText = "Copy to Resolve";

		private EncounterManager m_encounterManager;
		
		private ChosenStageData m_stateToCopy;
		private Encounter       m_currentEncounter;
		private string          m_stateTypeName;

		/// <summary>
		/// Adds the copy to the same list the source came from, so the copy's name is incremented
		/// to tell the two apart. For an Approach source nothing is added, but the refresh, the
		/// unsaved flag and the close still run.
		/// </summary>
		[Binding]
		public void OnDuplicateButtonPressed()
		{
			switch (m_stateToCopy.myState)
			{
				case VisState.e_View:
					m_currentEncounter.viewData.Add(CopyChosenStageData(VisState.e_View, true));
					break;
				case VisState.e_Reveal:
					m_currentEncounter.revealData.Add(CopyChosenStageData(VisState.e_Reveal, true));
					break;
				case VisState.e_Resolve:
					m_currentEncounter.resolveData.Add(CopyChosenStageData(VisState.e_Resolve, true));
					break;
				case VisState.e_Approach:
					Debug.LogWarning("CopyStatePopupVM: Should not have created popup for Approach state. Returning...");
					break;
			}
			
			m_encounterManager.RefreshStateList();
			m_encounterManager.encounterUnsaved = true;
			
			interfaceElement.CloseWindow();
		}
		
		/// <summary>
		/// Copies into the state shown by firstCopyButtonText and keeps the source name: View goes
		/// to Reveal, while Reveal and Resolve go to View.
		/// </summary>
		[Binding]
		public void OnFirstCopyButtonPressed()
		{
			switch (m_stateToCopy.myState)
			{
				case VisState.e_View:
					m_currentEncounter.revealData.Add(CopyChosenStageData(VisState.e_Reveal, false));
					break;
				case VisState.e_Reveal:
					m_currentEncounter.viewData.Add(CopyChosenStageData(VisState.e_View, false));
					break;
				case VisState.e_Resolve:
					m_currentEncounter.viewData.Add(CopyChosenStageData(VisState.e_View, false));
					break;
				case VisState.e_Approach:
					Debug.LogWarning("CopyStatePopupVM: Should not have created popup for Approach state. Returning...");
					break;
			}
			
			m_encounterManager.RefreshStateList();
			m_encounterManager.encounterUnsaved = true;
			
			interfaceElement.CloseWindow();
		}

		/// <summary>
		/// Copies into the state shown by secondCopyButtonText: View and Reveal go to Resolve, and
		/// Resolve goes to Reveal. These targets must stay in step with the labels chosen in
		/// SetButtonText.
		/// </summary>
		[Binding]
		public void OnSecondCopyButtonPressed()
		{
			switch (m_stateToCopy.myState)
			{
				case VisState.e_View:
					m_currentEncounter.resolveData.Add(CopyChosenStageData(VisState.e_Resolve, false));
					break;
				case VisState.e_Reveal:
					m_currentEncounter.resolveData.Add(CopyChosenStageData(VisState.e_Resolve, false));
					break;
				case VisState.e_Resolve:
					m_currentEncounter.revealData.Add(CopyChosenStageData(VisState.e_Reveal, false));
					break;
				case VisState.e_Approach: 
					Debug.LogWarning("CopyStatePopupVM: Should not have created popup for Approach state. Returning...");
					break;
			}
			
			m_encounterManager.RefreshStateList();
			m_encounterManager.encounterUnsaved = true;
			
			interfaceElement.CloseWindow();
		}

		[Binding]
		public void OnCloseButtonPressed()
		{
			interfaceElement.CloseWindow();
		}

		/// <summary>
		/// Must be called before any button handler, since they all read the fields set here. Each
		/// null argument throws ArgumentNullException.
		/// </summary>
		public void Setup(EncounterManager _encounterManager, ChosenStageData _stateToCopy, Encounter _currentEncounter, string _stateTypeName)
		{
			m_encounterManager =  _encounterManager ?? throw new ArgumentNullException(nameof(_encounterManager));
			m_stateToCopy      = _stateToCopy ?? throw new ArgumentNullException(nameof(_stateToCopy));
			m_currentEncounter = _currentEncounter ?? throw new ArgumentNullException(nameof(_currentEncounter));
			m_stateTypeName    = _stateTypeName ?? throw new ArgumentNullException(nameof(_stateTypeName));
			
			SetButtonText();
		}

		private void SetButtonText()
		{
			switch (m_stateToCopy.myState)
			{
				case VisState.e_View:
					firstCopyButtonText  = CopyToRevealText;
					secondCopyButtonText = CopyToResolveText;
					break;
				case VisState.e_Reveal:
					firstCopyButtonText  = CopyToViewText;
					secondCopyButtonText = CopyToResolveText;
					break;
				case VisState.e_Resolve:
					firstCopyButtonText  = CopyToViewText;
					secondCopyButtonText = CopyToRevealText;
					break;
				// An Approach source has no copy targets, so the popup closes itself as soon as it
				// is set up.
				case VisState.e_Approach:
					Debug.LogWarning("CopyStatePopupVM: Should not have created popup for Approach state. Returning...");
					OnCloseButtonPressed();
					break;
			}
		}

		/// <summary>
		/// Builds a copy of the source stage aimed at _visState, with a new stateID from
		/// AppManager. When duplicating, the name goes through IncrementGivenString, so 'Idle 2'
		/// becomes 'Idle 3' and 'Idle' becomes 'Idle 1'. The variant puts the encounter's
		/// prefabUsed in brackets after the type name, so 'Door' and 'Gate' give 'Door[Gate]'.
		/// </summary>
		private ChosenStageData CopyChosenStageData(VisState _visState, bool _duplicating)
		{
			return new ChosenStageData(m_stateToCopy)
				   {
					   myState   = _visState,
					   stateName = _duplicating
						   ? StringFormattingUtils.IncrementGivenString(m_stateToCopy.stateName)
						   : m_stateToCopy.stateName,
					   variant   = m_stateTypeName + "[" + m_currentEncounter.prefabUsed + "]",
					   stateID   = AppManager.Instance.GenerateUniqueIDUsingUserID()
				   };
		}
	}
}
