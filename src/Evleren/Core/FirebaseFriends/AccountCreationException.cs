namespace Evleren.Core.FirebaseFriends
{
    /// <summary>
    /// Why creating an account failed; e_none when the reason is not known.
    /// </summary>
    public enum AccountCreationException
    {
        e_none,
        e_invalidPassword,
        e_emailInUse,
        e_emailFormatting
    }
}
