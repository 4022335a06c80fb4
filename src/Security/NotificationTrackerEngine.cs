/*
 * Limits a notification to once per calendar day by keeping the last show time in the registry
 * value "notification_tracker". The time is written with DateTime.ToString and parsed with
 * TryParse, both using the current culture.
 */
namespace SmartText.Security
{
    class NotificationTrackerEngine : BaseRegistry
    {
        private const string subKeyName = "notification_tracker";
        

        private static void UpdateDate(DateTime dateTime)
        {
            UpdateRegistryString(subKeyName, dateTime.ToString());
        }

        private static DateTime GetDate()
        {
            var dt = DateTime.MinValue;
            var value = GetRegistryString(subKeyName);
            // GetRegistryString returns an empty string rather than null, so on first run TryParse
            // fails and dt stays at MinValue.
            if (value != null)
            {
                DateTime.TryParse(value.ToString(), out dt);
            }
            return dt;
        }

        public static bool ShouldShowNotification() {
            var show = false;

            var subKeyUpdatedDate = GetDate();
            //Write to registry only once a day
            var now = DateTime.Now;
            // Compares dates only, so showing at 23:59 and checking again at 00:01 shows the
            // notification again.
            if (subKeyUpdatedDate.Date != now.Date)
            {
                show = true;
                UpdateDate(now);
            }

            return show;
        }
    }
}
