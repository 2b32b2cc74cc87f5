/*
 * Seven icon choices for Android notifications, valued 0 through 6 in listing order.
 */
namespace Assets.SimpleAndroidNotifications
{
  public enum NotificationIcon
  {
    Bell,
    Clock,
    Event,
    Heart,
    Message,
    Star,
    Flame
  }
}
