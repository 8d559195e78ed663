namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// Kinds of notification payload; each payload stores its kind as an int.
    /// </summary>
    public enum EArdentNotificationType
    {
        Ambience,
        AmbienceParameterChange,
        ArdentMessage,
        CharacterStatus,
        ChosenViewState,
        ErrorLog,
        KickedFromCampaign,
        LoggedInViaCode,
        MessagesRestored,
        PartyData,
        PlayerCharacterData,
        PlayerLeftCampaign
    }
}
