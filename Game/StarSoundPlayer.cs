/*
 * Plays a UI sound, first setting its pitch to soundPitch[index] when the list is non-empty; with
 * a null or empty list the current pitch is kept.
 */
using UnityEngine;
using System.Collections.Generic;
public class StarSoundPlayer : MonoBehaviour {

	public UIPlaySound soundPlayer;
	public List<float> soundPitch;
	public void PlayStarSoundTrigger(int index){
		if(soundPlayer != null){
			if(soundPitch != null && soundPitch.Count > 0 )soundPlayer.pitch = soundPitch[index];
			soundPlayer.Play();
		}
	}
}
