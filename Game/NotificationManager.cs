/*
 * Keeps one persistent instance that schedules, cancels and clears Android local notifications
 * through the AndroidNotifications API. ScheduleComeBackNotifications cancels everything pending
 * and then schedules a single reminder one day out. Schedule builds each notification with the
 * app's product name as title and a request id from a static counter. ProfileManager calls it
 * after loading a profile.
 */
using System;
using Area730.Notifications;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
	public static NotificationManager Instance  					{ get { return s_Instance; } }

	private static DateTime UnitQueueEndTime = NGNetworkManager.Now;
	private static int _androidId = 0;

	private static NotificationManager s_Instance = null;

	public static string m_NotificationToken = string.Empty;


	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys any later copy's GameObject,
	/// returning false so that copy's Awake stops.
	/// </summary>
	private bool CreateSingleton()
	{
		if( s_Instance != null )
		{
			Destroy( gameObject );
			return false;
		}

		ToolKit.DontDestroyOnLoad( gameObject );
		s_Instance = this;
		return true;
	}

	private void Awake()
	{
		if( !CreateSingleton() )
			return;
	}

	public void ScheduleComeBackNotifications()
	{
		//cancel older ones if needed
		CancelScheduledNotifications();

		// Since pending notifications were cancelled just above, repeated calls leave one
		// reminder, due 86400 seconds later.
		Schedule( GetDaysInSeconds(1), "Come back today to get double XP for a day!", "NONE", 1);

		UnityEngine.Debug.Log("ComeBackNotifications local notification scheduled");
	}

	/// <summary>
	/// Converts whole days to seconds in int arithmetic, e.g. 1 gives 86400; more than 24855 days
	/// exceeds the int range.
	/// </summary>
	private int GetDaysInSeconds(int days)
	{
		return (days * 24 * 60 * 60);
	}

	void OnDestroy()
	{
		if( s_Instance == this )
		{
			s_Instance = null;
		}
	}

	public void Schedule( int seconds, string text, string group = "NONE", int badgecount = 1 )
	{
		// The static counter starts at 0 each run and goes up by one per call, so each
		// notification scheduled in a run gets its own id.
		var requestId = _androidId++;
		var title = Application.productName;
		var message = text;
		// The TimeSpan constructor accepts seconds beyond 59, e.g. 86400 becomes one day.
		var delay = new TimeSpan(0, 0, seconds);

		var builder = new NotificationBuilder(requestId, title, message);
		builder.setTicker("New notification arrived!")
			.setDefaults(1)
			.setAlertOnlyOnce(true)
			.setDelay(delay)
			.setRepeating(false)
			.setAutoCancel(true)
			.setSmallIcon("notify_icon_small")
			.setLargeIcon("notify_icon_large");

		var notification = builder.build();

		AndroidNotifications.scheduleNotification(notification);
		UnityEngine.Debug.Log("NOTIFICATION - Schedule notification: Scheduled notification " + seconds + "s from now. Group: " + group + ". Text: " + text);
	}

	private void ResetIconBadgeNumber()
	{

	}

	public void CancelScheduledNotifications()
	{
		AndroidNotifications.cancelAll();
		UnityEngine.Debug.Log("NOTIFICATION - Cancelled all scheduled local notifications");
	}

	public void AddScheduledNotifications()
	{
		ScheduleComeBackNotifications();
	}

	public void CancelScheduledNotificationsByGroup(string group)
	{
	}

	public void ClearReceivedNotifications()
	{
		UnityEngine.Debug.Log("NOTIFICATION - " + name + ": Clearing all received notifications");

		AndroidNotifications.clearAll();

		UnityEngine.Debug.Log("NOTIFICATION - " + name + ": Cleared all received notifications");
	}
}
