/*
 * Keeps one SocialManager alive, makes sure a FacebookEventListener sits on the same GameObject,
 * and initialises FacebookCombo each time the component is enabled. Its accessors read straight
 * from Social.localUser, so they reflect whatever user the platform currently reports.
 */
using System;
using UnityEngine;
using Prime31;

using FacebookUserProfile = UnityEngine.SocialPlatforms.IUserProfile;

public class SocialManager : MonoBehaviour
{
	public static Action onAuthenticated;

	public static Action onFriendsLoaded;
	private bool m_bFriendsLoaded = false;

	private static SocialManager s_Instance = null;

	static SocialManager() {}

	public bool IsAuthenticated() { return Social.localUser.authenticated; }

	public bool IsFriendsLoaded() { return m_bFriendsLoaded; }

	public string GetUserName() { return Social.localUser.userName; }

	public string GetUserId() { return Social.localUser.id; }

	/// <summary>
	/// Hashes the local user object, not its id string.
	/// </summary>
	public int GetUserHash() { return Social.localUser.GetHashCode(); }

	public Texture2D GetUserImage() { return Social.localUser.image; }

	public bool IsUnderage() { return Social.localUser.underage; }

	public FacebookUserProfile[] GetFriends() { return Social.localUser.friends; }

	public static SocialManager Instance  					{ get { return s_Instance; } }

	private bool CreateSingleton()
	{
		if( s_Instance != null )
		{
			Destroy( gameObject );
			return false;
		}

		// DontDestroyOnLoad works only on root GameObjects, so a parented instance survives scene
		// loads only if its parent does.
		if (!transform.parent) 
			DontDestroyOnLoad( gameObject );
		s_Instance = this;
		return true;
	}

	private void Awake()
	{
		if( !CreateSingleton() )
			return;

		// Adds the listener only if it is missing, so a prefab that already carries one does not
		// get a second.
		if( GetComponent<FacebookEventListener>() == null )
			gameObject.AddComponent<FacebookEventListener>();
	}

	private void OnEnable() 
	{
		FacebookCombo.init();
	}

	private void OnDestroy()
	{
		if( s_Instance == this )
		{
			s_Instance = null;
		}
	}
}
