/*
 * Caps the frame rate at 60 and draws a smoothed frames-per-second readout at the top-left of the
 * screen.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour{
	private GUIStyle style = new GUIStyle();

	void Awake(){
		style.fontSize = 20;
		style.normal.textColor = (Color.white);
		Application.targetFrameRate = 60;
	}

	void OnGUI(){
		float fps = 1.0f / Time.smoothDeltaTime; 
		GUI.Label(new Rect(10,5,50,20), fps.ToString("#,##0.0 fps"), style);
	}
}
