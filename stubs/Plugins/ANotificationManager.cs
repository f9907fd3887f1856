// Stand-in for the Android local-notification wrapper: scheduling and clearing are logged; nothing is ever shown.
public static class ANotificationManager
{
    public static void Init(string iconName) { SdkLog.Write("ANotificationManager.Init", iconName); }
    public static void SetEnabled(bool value) { SdkLog.Write("ANotificationManager.SetEnabled", value); }
    public static void ScheduleNotificationSecFromNow(int seconds, string message, string title) { SdkLog.Write("ANotificationManager.ScheduleNotificationSecFromNow", seconds, message, title); }
    public static void ClearActiveNotifications() { SdkLog.Write("ANotificationManager.ClearActiveNotifications"); }
    public static void ClearScheduledNotifications() { SdkLog.Write("ANotificationManager.ClearScheduledNotifications"); }
}
