namespace WeOnlineApp.CommonManager.Notifications
{
    /// <summary>Notices to users; the application holds one but sends none yet.</summary>
    public interface INotificationManager
    {
    }

    public class NullNotificationManager : INotificationManager
    {
        public static NullNotificationManager Instance { get; } = new NullNotificationManager();
    }
}
