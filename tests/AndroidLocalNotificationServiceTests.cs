/*
 * Checks that planning a local notification two hours ahead queues it with the plugin as a delay
 * carrying the "Flame" icon, and that Clear empties that queue.
 */
using System;
using Assets.SimpleAndroidNotifications;
using Xunit;

public class AndroidLocalNotificationServiceTests : EngineTest
{
    [Fact]
    public void PlannedNotificationWaitsUntilItsTimeAndClearCancelsIt()
    {
        var service = new AndroidLocalNotificationService();
        // Clearing first means the single-pending assertion below counts only this plan.
        service.Clear();

        service.Plan(DateTime.Now.AddHours(2), "Fuel", "Tank is full");

        // The plugin takes a delay from now, not a date.
        var planned = Assert.Single(NotificationManager.Pending);
        // Two hours is 120 minutes, and a little time passes between DateTime.Now here and the
        // delay being taken, so the delay lands at or just under 120.
        Assert.InRange(planned.Delay.TotalMinutes, 119.0, 120.0);
        Assert.Equal("Flame", planned.Icon);
        service.Clear();
        Assert.Empty(NotificationManager.Pending);
    }
}
