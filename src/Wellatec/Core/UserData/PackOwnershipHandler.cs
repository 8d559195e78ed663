using Evleren.Core; // AppManager
using System.Collections.Generic; // List
using System.Threading.Tasks;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;

namespace Wellatec.Core.UserData
{
    /// <summary>
    /// Collects the product names of packs the current user owns, from purchase transactions and
    /// from packs marked free. Dispose empties the list.
    /// </summary>
    public class PackOwnershipHandler : System.IDisposable
    {
        #region Members
        private List<string> m_ownedPacks = new List<string>();
        #endregion
        
        #region Properties

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove entries change the
        /// owned set directly.
        /// </summary>
        public List<string> ownedPacks { get { return m_ownedPacks; } }
        #endregion

        #region Public Functions
        /// <summary>
        /// Finds owned packs and free packs.
        /// </summary>
        public async Task FindOwnedPacks()
        {
            //find transactions with this user
            var searchURI = PostgreSQLAccessor.Instance.GetBaseURI<DBTransaction>() +
                            "?and=(user.eq." + AppManager.Instance.currentUserId + ")";

            // A null result from the request would throw on Count below; an empty list skips the
            // transaction lookup but free packs are still added.
            List<DBTransaction> dbTransactions = (await PostgreSQLAccessor.Instance.GetRequestData<List<DBTransaction>>(searchURI));
            
            //if there are any transactions, find packs for this user
            if (dbTransactions.Count > 0)
            {
                // Purchased packs are added before free ones, and nothing removes duplicates, so a
                // pack both bought and free appears twice.
                await FindPacks(dbTransactions);
            }
            //find free packs and add them to list of packs owned
            await FindFreePacks();
           
        }
      
        /// <summary>
        /// Finds free packs - just adds them to the list
        /// </summary>
        private async Task FindFreePacks()
        {
            var freeProducts = PostgreSQLAccessor.Instance.GetBaseURI<DBProduct>() + "?isfree=eq.true";
            
            var productList = (await PostgreSQLAccessor.Instance.GetRequestData<List<DBProduct>>(freeProducts)) as List<DBProduct>;
            productList?.ForEach(product => { ownedPacks.Add(product.product); });
        }

        /// <summary>
        /// Finds products that correspond to transaction ids, and adds them to the list of products owned
        /// </summary>
        /// <param name="_transactions"></param>
        private async Task FindPacks(List<DBTransaction> _transactions)
        {
            // One request per transaction, awaited in order, so lookup time grows with the number
            // of transactions.
            foreach (var transaction in _transactions)
            {
                var productInstanceSearchURI = PostgreSQLAccessor.Instance.GetBaseURI<DBProductInstanceTransaction>() +
                                               "?and=(transaction.eq." + transaction.transaction + ")";

                //find products corresponding to this transaction
                List<DBProductInstanceTransaction> productInstances =
                    (await PostgreSQLAccessor.Instance.GetRequestData<List<DBProductInstanceTransaction>>(
                        productInstanceSearchURI));
                // A transaction with no readable product instances is skipped rather than failing
                // the whole lookup.
                if (productInstances != null)
                {
                    AddPacksToPacksOwnedList(productInstances);
                }
            }

        }

        /// <summary>
        /// loop through products and add the pack details to the owned pack list
        /// </summary>
        /// <param name="_products"></param>
        private void AddPacksToPacksOwnedList(List<DBProductInstanceTransaction> _products)
        {
            foreach(var i in _products){
                // The two subscription products are left out so only packs count as owned.
                if ((i.product != "apple_gmSubscription") && (i.product != "google_gmSubscription")){
                    m_ownedPacks.Add(i.product);
                }
            }
        }
        #endregion
        
        #region SessionID
      
        /// <summary>
        /// Returns true if a session encounter within a session contains a pack that the user doesn't own.
        /// </summary>
        /// <param name="_sessionID"></param>
        /// <returns></returns>
        public async Task<bool> SessionContainsUncollectedPacks(string _sessionID, string _campaignID)
        {
            //get session products for session ID
            var sessionEncounterURI = PostgreSQLAccessor.Instance.GetBaseURI<DBSessionEncounter>() +
                                      "?and=(session.eq." + _sessionID + ", campaign.eq." + _campaignID + ")";
                
            
            var encounters =
                (await PostgreSQLAccessor.Instance.GetRequestData<List<DBSessionEncounter>>(sessionEncounterURI)) as List<DBSessionEncounter>;

            // Returns true at the first encounter whose product is missing from ownedPacks; an
            // empty encounter list returns false. Call FindOwnedPacks first or every encounter
            // looks uncollected.
            foreach (var encounter in encounters)
            {
                //if the product is NOT in the list of packs owned, return true
                if (!ownedPacks.Contains(encounter.product))
                {
                  
                    return true;
                }
            }

            return false;
        }

        #endregion

        public void Dispose()
        {
            m_ownedPacks.Clear();
        }
    }
}
