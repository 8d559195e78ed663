namespace Wellatec.Core.Audio
{
    /// <summary>
    /// Audio buses whose enabled state AudioSettingsController saves per role.
    /// </summary>
    public enum BusType
    {
        e_gmGlobal,
        e_gmPersonal,
        e_playerGlobal,
        e_playerPersonal,
        e_gmUI,
        e_playerUI
    }
}
