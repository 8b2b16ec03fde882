using UnityEngine;

/// <summary>
/// Keeps its object alive across scene loads; added by ToolKit.DontDestroyOnLoad.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
	void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
	}
}
