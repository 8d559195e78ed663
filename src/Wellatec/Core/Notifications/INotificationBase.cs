namespace Wellatec.Core.Notifications
{
    /// <summary>
    /// A notification payload: the text to show and the EArdentNotificationType value it carries.
    /// </summary>
    public interface INotificationBase
    {
        string NotificationMessage();
        string NotificationTitle();
        int NotificationType();
    }
}
