using UnityEngine;
using System.Collections.Generic;

// The purpose of this script is to be able to trigger particles effects from animations.

public class ParticlesAnimationTrigger : MonoBehaviour
{
	public GameObject[] particles;
	public List<GameObject> gameObjectToEnable;
	
	/// <summary>
	/// Called by name from animation events, so renaming these methods breaks the events that call
	/// them.
	/// </summary>
	private void PlayParticles(int index)
	{
		if (particles == null) return;
		if (index < 0 || index >= particles.Length) return;
		if (particles[index] == null) return;
		
		ParticleSystem system = particles[index].GetComponent<ParticleSystem>();
		if (system) system.Play();
	}
	
	// this is called when it is done...
	private void Disable()
	{
		gameObject.SetActive(false);
	}
	
	private void EnableNewGameObject()
	{
		if (gameObjectToEnable == null) return;
		// Only the first list entry is ever enabled.
		if (gameObjectToEnable.Count > 0 && gameObjectToEnable[0] != null)
		{
			gameObjectToEnable[0].SetActive(true);
		}
	}
}
