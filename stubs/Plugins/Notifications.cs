// Stand-in for the Area730 Android local-notifications plug-in: scheduled notifications are kept in memory (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications
{
	public class Notification
	{
		public int Id;
		public string Title, Body, Ticker, SmallIcon, LargeIcon;
		public int Defaults;
		public bool AlertOnlyOnce, Repeating, AutoCancel;
		public TimeSpan Delay;
		// Time.realtimeSinceStartup at which it is shown; set when scheduled.
		public float FireTime;
	}

	public class NotificationBuilder
	{
		readonly Notification m_N = new Notification();

		public NotificationBuilder(int id, string title, string body) { m_N.Id = id; m_N.Title = title; m_N.Body = body; }

		public NotificationBuilder setTicker(string ticker) { m_N.Ticker = ticker; return this; }
		public NotificationBuilder setDefaults(int defaults) { m_N.Defaults = defaults; return this; }
		public NotificationBuilder setAlertOnlyOnce(bool once) { m_N.AlertOnlyOnce = once; return this; }
		public NotificationBuilder setDelay(TimeSpan delay) { m_N.Delay = delay; return this; }
		public NotificationBuilder setRepeating(bool repeating) { m_N.Repeating = repeating; return this; }
		public NotificationBuilder setAutoCancel(bool autoCancel) { m_N.AutoCancel = autoCancel; return this; }
		public NotificationBuilder setSmallIcon(string icon) { m_N.SmallIcon = icon; return this; }
		public NotificationBuilder setLargeIcon(string icon) { m_N.LargeIcon = icon; return this; }

		public Notification build() { return m_N; }
	}

	public static class AndroidNotifications
	{
		// Scheduled and not cancelled; those whose FireTime has passed count as shown until clearAll.
		public static readonly List<Notification> Scheduled = new List<Notification>();

		static AndroidNotifications() { EngineLoop.onReset += Scheduled.Clear; }

		public static void scheduleNotification(Notification notification)
		{
			notification.FireTime = Time.realtimeSinceStartup + (float)notification.Delay.TotalSeconds;
			Scheduled.Add(notification);
		}

		public static void cancelAll() { Scheduled.RemoveAll(n => n.FireTime > Time.realtimeSinceStartup); }

		public static void clearAll() { Scheduled.RemoveAll(n => n.FireTime <= Time.realtimeSinceStartup); }
	}
}
