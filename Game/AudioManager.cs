/*
 * Keeps one persistent audio manager that plays music, ambient sound and pooled 3D sound effects.
 * Awake claims the static instance and fills a stack of idle child AudioSources. PlayOneShot and
 * PlayLooping pop a source, start it and record it in playingSources. Update moves the listener
 * onto its target, keeps following sources in place and returns finished non-looping sources to
 * the pool. Looping sources go back only through StopLooping.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first manager; any later manager destroys its own GameObject, and
    /// OnDestroy clears this only if it still points at the destroyed object.
    /// </summary>
    public static AudioManager instance;
	public AudioMixerGroup audioMixedGroup;
    public Transform audioListener;
	/// <summary>
	/// When null, Update falls back to Camera.main for the listener position.
	/// </summary>
	private Transform audioListenerTarget;
	[Header("Sourcer")]
	public AudioSource musicSource;
	public AudioSource ambientSource;

	[Header("Music")]
	public AudioClip menuMusic;
	public AudioClip battleMusic;

	[Header("Sound clips")]
	public AudioClip explosionSound;
	public AudioClip reloadSound;

	public AudioClip victorySound;
	public AudioClip defeatSound;

    [SerializeField]
    internal Stack<AudioSource> audioSourcePool = new Stack<AudioSource>(32);
    [System.NonSerialized]
    public int MAX_AUDIOSOURCES = 64;

    /// <summary>
    /// Sources handed out for playback, which Update scans each frame; looping ones stay here until
    /// StopLooping removes them.
    /// </summary>
    List<AudioSource> playingSources = new List<AudioSource>();
    /// <summary>
    /// Maps a playing source to a Transform whose position Update copies onto the source every
    /// frame.
    /// </summary>
    Dictionary<AudioSource, Transform> follow = new Dictionary<AudioSource, Transform>();

	public void SetAudioListenerTarget(Transform target)
	{
		audioListenerTarget = target;
	}

	private void OnLevelWasLoaded(int level)
	{
		// Any scene whose name contains "Scene" gets battle music with ambient sound; every other
		// scene gets menu music without ambient, after a victory or defeat one-shot if GUIManager
		// is showing that panel.
		if (SceneManager.GetActiveScene().name.Contains("Scene"))
		{
			PlayMusic(battleMusic);
			PlayAmbient(true);
		}
		else
		{
			if (GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen)
			{
				instance.PlayOneShot(instance.victorySound);
			}
			else if (GUIManager.CurrentPanel == GUIManager.Panel.DefeatScreen)
			{
				instance.PlayOneShot(instance.defeatSound);
			}

			PlayMusic(menuMusic);
			PlayAmbient(false);
		}
	}

	public void PlayMusic(AudioClip clip)
	{
		if (musicSource == null)
		{
			return;
		}

		// Leaves the same clip playing uninterrupted, so a scene load that asks for the current
		// music does not restart it.
		if (musicSource.clip == clip && musicSource.isPlaying)
		{
			return; // don't fire the same sound on and on
		}

		musicSource.clip = clip;
		musicSource.Play();
	}

	public void PlayAmbient(bool status)
	{
		if (ambientSource == null)
		{
			return;
		}

		// The source changes state only when it differs from the request, so repeated calls never
		// restart the ambient loop.
		if (status && !ambientSource.isPlaying)
		{
			ambientSource.Play();
		}
		else if (!status && ambientSource.isPlaying)
		{
			ambientSource.Stop();
		}
	}

    void Update()
    {
        //Override listener position and rotation
        if (audioListener)
        {
            // If there is neither a target nor a main camera, the listener keeps its last pose.
            Transform target = audioListenerTarget != null ? audioListenerTarget : (Camera.main ? Camera.main.transform : null);
            if (target)
            {
                audioListener.position = target.position;
                audioListener.rotation = target.rotation;
            }
        }

        // release finished sources
        for (int i = playingSources.Count - 1; i >= 0; --i)
        {
            AudioSource s = playingSources[i];
            if (s == null)
                continue;
            // Looping sources never finish on their own, so only StopLooping releases them.
            if (s.loop)
                continue;
            if (!s.isPlaying)
            {
                ReturnAudioSourceToPool(s);
                playingSources.RemoveAt(i);
                follow.Remove(s);
            }
            // A source released above has already lost its follow entry, so this lookup fails for
            // it and it is not moved.
            Transform t;
            if (follow.TryGetValue(s, out t) && t != null)
            {
                s.transform.position = t.position;
            }
        }
    }

    void Awake()
    {
        if (instance)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        if (!audioListener)
        {
            AudioListener l = FindObjectOfType<AudioListener>();
            if (l)
            {
                audioListener = l.transform;
            }
        }

        // Pre-creating the sources keeps GameObject creation out of playback, unless the pool runs
        // dry.
        for (int i = 0; i < MAX_AUDIOSOURCES; ++i)
        {
            AudioSource audioSource = CreatePooledAudioSource(i);
            audioSourcePool.Push(audioSource);
        }
    }

    AudioSource CreatePooledAudioSource(int idx)
    {
        GameObject g = new GameObject("PooledAudioSource_" + idx.ToString("000"));
        AudioSource audioSource = g.AddComponent<AudioSource>();
        audioSource.transform.parent = this.transform;
        audioSource.transform.ResetLocal();
        audioSource.playOnAwake = false;
        // Each pooled source is fully 3D, fades linearly out to 200 units and has almost no
        // doppler shift. It uses the mixer group assigned when it is created.
        audioSource.maxDistance = 200f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.spatialBlend = 1.0f;
        audioSource.dopplerLevel = 0.05f;
        audioSource.spread = 0f;
		audioSource.outputAudioMixerGroup = audioMixedGroup;
        return audioSource;
    }

	void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public AudioSource GetAudioSourceFromPool()
    {
        if (audioSourcePool.Count == 0)
        {
            // Prefix increment: with the count at 64, the new source is named
            // PooledAudioSource_065 and the count becomes 65. The source is not pushed now and
            // joins the pool only when it is returned.
            AudioSource source = CreatePooledAudioSource(++MAX_AUDIOSOURCES);
            return source;
        }

        return audioSourcePool.Pop();
    }

    public void ReturnAudioSourceToPool(AudioSource source)
    {
        if (!source)
            return;
        // Callers may have reparented the source, so it is moved back under the manager before
        // reuse.
        if (source.transform.parent != this.transform) 
        {
            source.transform.parent = this.transform;
        }
        source.Stop();
        // Clearing loop means the next borrower does not inherit looping from a PlayLooping
        // caller.
        source.loop = false;
        source.transform.ResetLocal();
        audioSourcePool.Push(source);
        follow.Remove(source);
    }

    public AudioSource PlayOneShot(AudioClip clip)
    {
        if (!clip)
            return null;
        // Borrows from the static instance rather than this object, so calls on a duplicate
        // manager still use the surviving pool.
        AudioSource source = instance.GetAudioSourceFromPool();
        if (source != null)
        { 
            source.PlayOneShot(clip);
            playingSources.Add(source);
        }
        return source;
    }

    public AudioSource PlayOneShot(AudioClip clip, Transform t)
    {
        AudioSource source = PlayOneShot(clip);
        if (source)
        {
            follow.Add(source, t);
        }
        return source;
    }

    public AudioSource PlayOneShot(AudioClip clip, Vector3 position)
    {
        AudioSource source = PlayOneShot(clip);
        if (source)
        {
            source.transform.position = position;
        }
        return source;
    }

    public AudioSource PlayLooping(AudioClip clip)
    {
        if (!clip)
            return null;
        AudioSource source = instance.GetAudioSourceFromPool();
        if (source != null)
        {
            source.clip = clip;
            source.loop = true;
            source.Play();
            playingSources.Add(source);
        }
        return source;
    }

    public AudioSource PlayLooping(AudioClip clip, Transform t)
    {
        AudioSource source = PlayLooping(clip);
        if (source)
        {
            // Overwrites an existing entry instead of adding, since Dictionary.Add throws on a
            // duplicate key.
            if (follow.ContainsKey(source))
            {
                follow[source] = t;
            }
            else
            {
                follow.Add(source, t);
            }
        }
        return source;
    }

    public AudioSource PlayLooping(AudioClip clip, Vector3 position)
    {
        AudioSource source = PlayLooping(clip);
        if (source)
        {
            source.transform.position = position;
        }
        return source;
    }

    public void StopLooping(AudioSource source)
    {
        // Removed from playingSources first so Update does not handle the source after it is back
        // in the pool.
        playingSources.Remove(source);
        ReturnAudioSourceToPool(source);
    }
}
