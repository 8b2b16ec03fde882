using UnityEngine;

/// <summary>
/// Empty lobby panel component; Start and Update do nothing yet.
/// </summary>
public class LobbyTopPanel : MonoBehaviour 
{
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
