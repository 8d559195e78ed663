using Evleren.Core.Postgres.Datatypes;
using System;
using UnityEngine;
using UnityWeld;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.IAP
{
    /// <summary>Handles the view model for a popup that displays information for a subscription product in the Friends Store.
    /// <br />This cannot be bound through UnityWeld and must be bound using the MonobehaviourViewModelProvider's AddChildViewModel() method..
    /// </summary>
    [Binding]
    public class SubscriptionProductElementVM : InstancedViewModel
    {
        private DBProduct m_monthlyProduct, m_yearlyProduct;
        private StoreVM m_storeVM;

        [Binding]
        /// <summary>Returns the name of the subscription product as a string.</summary>
        public string productName
        {
            get { return m_monthlyProduct.name; }
        }

        [Binding]
        public bool monthlyPlanSelected
        {
            // Compares references, so the selection must be the same instance passed to Setup.
            get { return m_storeVM.currentlySelectedProduct == m_monthlyProduct; }
        }

        [Binding]
        public bool yearlyPlanSelected
        {
            get { return m_storeVM.currentlySelectedProduct == m_yearlyProduct; }
        }

        [Binding]
        public bool isPlayerSubscription
        {
            get { return m_monthlyProduct.product.Contains("player"); }
        }

        [Binding]
        public bool isGMPartySubscription
        {
            // Substring match on the product id, like the player check.
            get { return m_monthlyProduct.product.Contains("gmParty"); }
        }

        [Binding]
        public void OnMonthlyPlanSelected()
        {
            m_storeVM.ChangeSelectedProduct(m_monthlyProduct);
        }

        [Binding]
        public void OnYearlyPlanSelected()
        {
            m_storeVM.ChangeSelectedProduct(m_yearlyProduct);
        }

        /// <summary>
        /// Must run before any binding reads a property, since every getter dereferences these
        /// fields.
        /// </summary>
        public void Setup(DBProduct _monthlyProduct, DBProduct _yearlyProduct, StoreVM _storeVM)
        {
            m_monthlyProduct = _monthlyProduct ?? throw new System.ArgumentNullException(nameof(_monthlyProduct));
            m_yearlyProduct = _yearlyProduct ?? throw new System.ArgumentNullException(nameof(_yearlyProduct));
            m_storeVM = _storeVM ?? throw new System.ArgumentNullException(nameof(_storeVM));
        }

        /// <summary>
        /// Called by the store after each selection change; the flags have no setters and otherwise
        /// stay stale.
        /// </summary>
        public void UpdateSelectedButtons()
        {
            OnPropertyChanged(nameof(monthlyPlanSelected));
            OnPropertyChanged(nameof(yearlyPlanSelected));
        }
    }
}
