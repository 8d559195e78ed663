using System;

namespace Wellatec.Core.Exceptions
{
    /// <summary>
    /// Thrown when a file could not be downloaded from storage.
    /// </summary>
    public class DownloadFailedException : Exception
    {
        public DownloadFailedException(string _message) : base(_message)
        {
        }
    }
}
