/*
 * Tracks which of a set of serialized transforms are taken, with one free flag each. Awake marks
 * every slot free, and callers then find, query and set slots by index.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CoverPoint : NGBehaviour
{
	[SerializeField]
	internal Transform[]	coverPoints;

	internal bool[]	 		free;

	internal void Awake()
	{
		if (coverPoints != null) {
			free = new bool[coverPoints.Length];
			
			for (int i = 0; i < free.Length; i++)
				free [i] = true;
		}
	}

	internal int GetNextFreePoint()
	{
		if (free != null) {
			for (int i = 0; i < free.Length; i++) {
				if (free [i]) 
					return i;
			}
		}

		// -1 means no slot is free, which includes the case where coverPoints was null at Awake.
		return -1;
	}

	internal bool IsPointFree(int index)
	{
		if (free == null || index < 0 || index >= free.Length) 
			return false;
		
		return free [index];
	}

	internal void SetPoint(int index, bool _free)
	{
		if (free == null || index < 0 || index >= free.Length) 
			return;
		
		free[index] = _free;
	}
}
