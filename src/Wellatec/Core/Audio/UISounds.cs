/*
 * Enum members take the default C# numbering in declaration order, so e_confirm is 0 and
 * e_genClick is 14.
 */
namespace Wellatec.Core.Audio
{
    /// <summary>
    /// UI sounds UIAudioController can play.
    /// </summary>
    public enum UISounds
    {
        e_confirm,
        e_deny,
        e_start,
        e_end,
        e_purchased,
        e_in,
        e_out,
        e_messageSend,
        e_messageReceive,
        e_host,
        e_joinAsPlayer,
        e_screenshot,
        e_diceRoll,
        e_loading,
        e_genClick
    }
}
