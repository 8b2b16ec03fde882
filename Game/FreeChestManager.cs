/*
 * Tracks a stack of free chests that refills by one per interval up to a maximum, all in static
 * state shared by every instance. The interval settings (from the game config) and the saved
 * status (last receive time and count) can arrive in either order. Catch-up runs only once both
 * are set, and then on every ChestOpened and every five seconds. Each catch-up fires
 * onChestUpdated.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FreeChestManager : MonoBehaviour
{
	public static FreeChestManager instance = null;
	
	internal static DateTime nextChestReceiveTime;

	private static DateTime lastChestReceivedTime;
	private static TimeSpan chestReceiveInterval;
	
	internal static int currentChestAmount;
	private static int maxChestAmount;
	
	internal static bool intervalInited = false;
	internal static bool chestStatusInited = false;
	
	internal static bool initToDefault = false;

	internal static Action onChestUpdated = null;

	internal static void InitChestInterval (TimeSpan chestInterval, int maxAmount) {
		maxChestAmount = maxAmount;

		chestReceiveInterval = chestInterval;

		// If the status arrived first it was stored unclamped with no next time, so it is replayed
		// here to apply the maximum and compute the next receive time.
		bool statusFirst = chestStatusInited && !intervalInited;
		intervalInited = true;
		if (statusFirst)
			InitChestStatus(lastChestReceivedTime, currentChestAmount);
		if (initToDefault)
			InitToDefault();
		RefreshNextChestReceiveTime();
	}
	
	internal static void InitToDefault () {
		if (!intervalInited || !initToDefault)
			return;
		
		initToDefault = false;
		
		InitChestStatus(DateTime.UtcNow, 0);
	}
	
	internal static void InitChestStatus (DateTime lastClick, int chestsInStack) {
		lastChestReceivedTime = lastClick;
		currentChestAmount = chestsInStack;
		
		if (intervalInited) {
			// For example, with a maximum of 3 a saved count of 5 becomes 3.
			currentChestAmount = Mathf.Min(maxChestAmount, currentChestAmount);
			nextChestReceiveTime = lastChestReceivedTime + chestReceiveInterval;
		}
		
		chestStatusInited = true;
		RefreshNextChestReceiveTime();
	}

	private static void RefreshNextChestReceiveTime () {
		if (!intervalInited || !chestStatusInited)
			return;
		
		if (currentChestAmount < maxChestAmount) {
			// Worked example: a 2-hour interval, a maximum of 3, a count of 0 and a last receive 5
			// hours ago give a next time 3 hours ago. Two passes raise the count to 2 and push the
			// next time 1 hour into the future.
			while (nextChestReceiveTime < DateTime.UtcNow && currentChestAmount < maxChestAmount) {
				currentChestAmount++;
				nextChestReceiveTime += chestReceiveInterval;
			}
		} else {
			// A full stack keeps its next time pinned to now, so the timer only starts again from
			// ChestOpened.
			nextChestReceiveTime = DateTime.UtcNow;
		}
		
		if (onChestUpdated != null)
			onChestUpdated();
	}

	internal static void ChestOpened () {
		lastChestReceivedTime = DateTime.UtcNow;
		nextChestReceiveTime = lastChestReceivedTime + chestReceiveInterval;
		
		// The count never drops below zero, even when no chest was available to open.
		currentChestAmount--;
		if (currentChestAmount < 0)
			currentChestAmount = 0;
		
		RefreshNextChestReceiveTime();
	}

    void Start()
	{
        if (instance == null)
        {
            instance = this;
        }

		StartCoroutine(LoadFromGameConfig());
		StartCoroutine(NotificationSimulator());
	}
	
	IEnumerator LoadFromGameConfig()
	{
		while ( !ConfigData.ConfigsLoaded() )
		{
			yield return null;
		}
		
		// init the chest manager
		JSONObject freeChestData = ConfigData.GetGameConfig().GetFreeChestData();
		if (freeChestData == null || !freeChestData.isContainer) {

			yield break;
		}
			
		// get the interval time
		int chestInterval = freeChestData.GetInt("duration", 2); // 2 hours as default

		string intervalType = freeChestData.GetString("ts", "hours"); // hours is default
		// Any "ts" value other than "hours" or "minutes" reads the duration as days; for example,
		// a duration of 30 with "minutes" gives 30 minutes.
		TimeSpan interval = new TimeSpan (chestInterval,0,0,0);
		if (intervalType == "hours")
			interval = new TimeSpan(0,chestInterval,0,0);
		if (intervalType == "minutes")
			interval = new TimeSpan(0,0,chestInterval,0);

		// get the chest storage amount
		int maxChests = freeChestData.GetInt("chest", 0); //0 chests as default

		InitChestInterval(interval, maxChests);
	}
	
	IEnumerator NotificationSimulator()
	{
		// Stops once the component is destroyed, because a destroyed Unity object compares equal
		// to null.
		while(this != null && Application.isPlaying) 
		{
			yield return new WaitForSeconds(5);
			
			if (intervalInited && chestStatusInited)
				RefreshNextChestReceiveTime();
		}
	}
}
