/*
 * Rewrites a label once per second with the time left until the next free chest, using a coroutine
 * that OnEnable restarts and OnDisable stops.
 */
using UnityEngine;
using System.Collections;
using System;

public class FreeChestTimer : MonoBehaviour {

	public UILabel freeChestTimer;
	TimeSpan timeLeft;
	string days, hours;
	string notification = "NEXT AVAILABLE IN: ";
	Coroutine _chestTimer;

	void OnEnable(){
		if(_chestTimer != null && freeChestTimer != null)
			StopCoroutine(_chestTimer);
	
		_chestTimer = StartCoroutine(ChestTimer());
	}

	void OnDisable(){
		if(_chestTimer != null)
			StopCoroutine(_chestTimer);
		_chestTimer = null;
	}

	IEnumerator ChestTimer(){

		while(gameObject != null && gameObject.activeSelf && freeChestTimer != null){
			// One minute is added so the minutes round up. Zero or negative days and hours are
			// left out; for example, a result of 1 day, 2 hours and 5 minutes shows "NEXT
			// AVAILABLE IN: 1D 2H 5MIN".
			timeLeft = FreeChestManager.nextChestReceiveTime - System.DateTime.UtcNow + TimeSpan.FromMinutes(1);
			days = (timeLeft.Days <=0)? string.Empty : timeLeft.Days + "D ";
			hours = (timeLeft.Hours <= 0)? string.Empty : timeLeft.Hours + "H ";
			freeChestTimer.text = notification + days + hours + timeLeft.Minutes + "MIN";
			yield return new WaitForSeconds(1);
		}

		_chestTimer = null;
	}
}
