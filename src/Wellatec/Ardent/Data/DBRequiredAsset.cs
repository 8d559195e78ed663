using Firebase.Database;
using Newtonsoft.Json;
 

using Evleren.Core.FirebaseFriends;

namespace Wellatec.Ardent.Data
{
    /// <summary>
    /// Handles storing Required Asset Data in the database (read through PostgreSQLAccessor).
    /// </summary>
    public class DBRequiredAsset : IDBDataType
    {
        /// <summary>
        /// The filepath to the remote asset.
        /// </summary>
        public string requiredasset;

        /// <summary>
        /// The version number of the asset being checked against the most recently downloaded version.
        /// </summary>
        public int versionnumber;

        /// <summary>
        /// The tiny url download path to the remote asset.
        /// </summary>
        public string downloadlink;

        // Returns name of the table.
        public string TableName()
        {
            // Table name in the database under which required-asset records are stored.
            return "requiredasset";   
        }
    }
}
