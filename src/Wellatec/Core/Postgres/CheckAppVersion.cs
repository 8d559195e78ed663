using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evleren.Core.Postgres;
using UnityEngine;

namespace Wellatec.Core.Postgres
{
    /// <summary>
    /// Compares the running version with the released versions listed in table appversion.
    /// </summary>
    public static class CheckAppVersion
    {
        /// <summary>
        /// How strongly a listed version asks for an update; stored in the status column by name without "e_".
        /// </summary>
        public enum VersionStatus { e_Mandatory, e_Optional }

        /// <summary>
        /// True when a version listed with the given status is newer than Application.version (the iOS column on iOS).
        /// </summary>
        public static async Task<bool> CheckOutdatedVersion(VersionStatus _status)
        {
            string status = _status.ToString().Substring(2);
            string uri = PostgreSQLAccessor.Instance.GetBaseURI<DBAppVersion>() + "?status=eq." + status;
            List<DBAppVersion> versions = await PostgreSQLAccessor.Instance.GetRequestData<List<DBAppVersion>>(uri);
            if (versions == null) return false;

            if (!Version.TryParse(Application.version, out Version runningVersion))
            {
                Debug.LogWarning($"{nameof(CheckAppVersion)}: Running version {Application.version} cannot be compared.");
                return false;
            }

            foreach (DBAppVersion version in versions)
            {
                string listedVersion = Application.platform == RuntimePlatform.IPhonePlayer ? version.iosappversion : version.appversion;
                if (Version.TryParse(listedVersion, out Version parsedVersion) && parsedVersion > runningVersion) return true;
            }

            return false;
        }
    }
}
