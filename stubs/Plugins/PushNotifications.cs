// Stand-in for the push-notification SDK Zenmetor.PushNotifications: no device token without a network; local notifications are logged.
using System;

namespace Zenmetor.PushNotifications
{
    public class PushNotifications
    {
        public interface ILocalNotification
        {
            string alertBody { get; }
            DateTime fireDate { get; }
            int applicationIconBadgeNumber { get; set; }
        }

        static readonly PushNotifications instance = new PushNotifications();

        public static PushNotifications GetInstance() { return instance; }

        public string GetDeviceToken() { return string.Empty; }

        public void ScheduleLocalNotification(ILocalNotification notification)
        {
            SdkLog.Write("PushNotifications.ScheduleLocalNotification", notification.alertBody, notification.fireDate, notification.applicationIconBadgeNumber);
        }
    }
}
