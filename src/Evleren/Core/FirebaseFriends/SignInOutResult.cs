namespace Evleren.Core.FirebaseFriends
{
    /// <summary>
    /// Outcome of an e-mail sign-in.
    /// </summary>
    public enum SignInOutResult
    {
        e_Fail,
        e_Success,
        e_Unverified
    }
}
