// Stand-in for the Firebase SDK core (namespace Firebase): the dependency check and the exception the services fault with.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableUpdating
    }

    public static class FirebaseApp
    {
        /// <summary>Nothing needs fixing here: the stand-in services are in this process, so they are available.</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.Run(() => DependencyStatus.Available);
        }
    }

    /// <summary>A failed service call; the message says why.</summary>
    public class FirebaseException : Exception
    {
        public FirebaseException(string _message) : base(_message) { }
    }
}
