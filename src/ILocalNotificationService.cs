/*
 * Contract for scheduling local notifications at a DateTime, clearing them and requesting
 * permission.
 */
using System;
using Assets.SimpleAndroidNotifications;

public interface ILocalNotificationService
{
  void Clear();
  
  void Plan(DateTime dateTime, string title, string body);

  void AskPermission();
}
