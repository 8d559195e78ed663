/*
 * Fetches and stores default-state records through the shared PostgreSQLAccessor. Each call starts
 * from the base URI registered for DBDefaultState, then either filters by asset or posts a whole
 * record.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using Evleren.Core;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;

namespace Wellatec.Ardent.CK.Accessors
{
    public static class DefaultStateAccessor
    {
        public static async Task<DBDefaultState> GetDefaultState(string _asset)
        {
            string url = PostgreSQLAccessor.Instance.GetBaseURI<DBDefaultState>();
            // A null asset becomes an empty filter value, and escaping stops characters such as &
            // from splitting the query.
            url += "?asset=eq." + Uri.EscapeDataString(_asset ?? string.Empty);
            return await PostgreSQLAccessor.Instance.GetRequestData<DBDefaultState>(url);
        }

        public static async Task PostDefaultState(DBDefaultState _defaultState)
        {
            string url = PostgreSQLAccessor.Instance.GetBaseURI<DBDefaultState>();

            await PostgreSQLAccessor.Instance.PostRequestData(url, null, _defaultState);
        }
    }
}
