/*
 * Holds a notification id in a mutable static field, zero until assigned.
 */
namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public static class NotificationIds
    {
       public static int UnhandledExceptionId;
    }
}
