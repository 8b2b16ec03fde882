/*
 * Loads weapon stats as JSON from the server's weapon endpoint, or from a bundled weapons resource
 * if the request errors, and answers stat lookups by weapon name, rank and level. WeaponManager is
 * a singleton that persists across scenes, and any second instance destroys its own GameObject in
 * Awake. Start begins the load only while the static weaponStatsLoaded flag is false.
 * WeaponStatArray turns each top-level JSON entry into a WeaponStat, and each WeaponStat builds a
 * level_stats chain in which every entry inherits fields it leaves out from the entry before it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WeaponModule
{
public class WeaponManager : MonoBehaviour
{	
	public static WeaponManager 	instance		{ get { return _instance; } }
	private static WeaponManager	_instance;
	/// <summary>
	/// This flag is static, so it is shared by every instance. It stays false if both the server
	/// and the local resource fail, so Start on a later instance tries again.
	/// </summary>
	internal static bool weaponStatsLoaded = false;

	public ParticleSystem[]	muzzleflash;

	[SerializeField]
	internal Weapon[]		weapons;

	public WeaponStatArray weaponStats;
	
	public void ShowMuzzleFlash(Vector3 position, Quaternion rotation, Vector3 velocity, int size)
	{
		if (muzzleflash == null) return;
		if (size < 0 || size >= muzzleflash.Length) return;
		
		// The array entry itself is moved, and each particle system in it, including its own,
		// emits one particle, so no new object is created.
		ParticleSystem prefab = muzzleflash[size];
		prefab.transform.position = position;
		prefab.transform.rotation = rotation;
		
		ParticleSystem[] particles = prefab.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particle in particles)
		{
			particle.Emit (1);
		}
	}
	
	void Awake()
	{
		// A manager already exists, so this duplicate removes its whole GameObject and returns
		// before claiming the singleton.
		if (_instance)
		{
			UnityEngine.Object.Destroy(this.gameObject);
			return;
		}

		WeaponManager._instance = this;
		ToolKit.DontDestroyOnLoad(this.gameObject);
	}
	
	void OnDestroy()
	{
		// Only the registered instance clears the slot, so a destroyed duplicate cannot erase the
		// live one.
		if(WeaponManager._instance == this)
			WeaponManager._instance = null;
	}
	
	public void Start ()
	{
		if (weaponStatsLoaded == false)
			StartCoroutine (LoadWeaponData ());
	}

	System.Collections.IEnumerator LoadWeaponData ()
	{
		weaponStatsLoaded = false;

		WWW serverRequest = new WWW (NetworkRequestManager.SERVER_URL + "/weapon/");
		yield return serverRequest;

		string data;
		// If the bundled asset is also missing, the coroutine ends with weaponStats unchanged and
		// the flag still false.
		if (!string.IsNullOrEmpty (serverRequest.error)) {
			Debug.LogError("Weapon data returned error: " + serverRequest.error);

			TextAsset jsonFile = Resources.Load<TextAsset>("weapons");
			if (jsonFile == null) {
				Debug.LogError("Local weapon data not found");
				yield break;
			}

			data = jsonFile.text;
		}
		else
			data = serverRequest.text;

		JSONObject json = new JSONObject (data);
		// If the parsed JSON is falsy, weaponStats keeps its old value, but the flag is still set
		// to true.
		if (json)
			weaponStats = new WeaponStatArray (json);

		weaponStatsLoaded = true;
	}
	
	/// <summary>
	/// An exact rank and level match returns at once. Otherwise every entry whose rank and level
	/// are both at or below the request is a candidate, and the one ordered last by
	/// SortWeaponsByRankAndLevel is returned. Returns null when nothing qualifies.
	/// </summary>
	public WeaponStat GetWeaponStats(string name, int rank, int level)
	{
		if (weaponStats == null) return null;
		
		List<WeaponStat> matches = new List<WeaponStat>();
		for (int i = 0, max = weaponStats.weapons.Length; i < max; i++)
		{
			WeaponStat s = weaponStats.weapons[i];
			if (!s)
				continue;
			if (s.name != name)
				continue;
			
			// An entry whose rank or level is zero or less, such as the -1 used when the field is
			// absent, is never matched itself, but its level_stats are still searched.
			if (s.rank > 0 && s.level > 0)
			{
				if (s.rank == rank && s.level == level)
					return s;
				else if (s.rank <= rank && s.level <= level)
					matches.Add(s);
			}
			
			int levelStatsCount = (s.level_stats == null) ? 0 : s.level_stats.Length;
			for (int j = 0; j < levelStatsCount; j++)
			{
				WeaponStat s2 = s.level_stats[j];
				if (!s2)
					continue;
				if (s2.rank > 0 && s2.level > 0)
				{
					if (s2.rank == rank && s2.level == level)
						return s2;
					else if (s2.rank <= rank && s2.level <= level)
						matches.Add(s2);
				}
			}
		}
		
		if (matches.Count == 0)
			return null;
		
		// For example, a request for rank 2, level 3 over entries (1,3), (2,1), (2,2) and (3,1)
		// drops (3,1). The rest sort by rank and then level, so (2,2) is returned.
		if (matches.Count > 1)
			matches.Sort(WeaponStat.SortWeaponsByRankAndLevel);
		
		return matches[matches.Count - 1];
	}
	
	internal Weapon GetWeapon(string name)
	{
		if (weapons != null)
		{
			for (int i = 0; i < weapons.Length; i++)
			{
				Weapon w = weapons[i];
				// Returns a fresh instantiated copy of the first weapon with a matching name, not
				// the serialized asset.
				if (w.weaponName == name)
					return UnityEngine.Object.Instantiate(w);
			}
		}
		
		return null;
	}
}

public class WeaponStatArray
{
	public WeaponStat[] weapons;
	
	public WeaponStatArray(JSONObject json)
	{
		if (!json) return;
		
		// Each top-level entry gets no previous entry, so any field it omits takes the class
		// default.
		weapons = new WeaponStat[json.Count];
		for (int i = 0; i < json.Count; i++) {
			JSONObject j = json[i];
			WeaponStat s = new WeaponStat (j, null);
			weapons [i] = s;
		}
	}
}

public class WeaponStat
{
	internal string name = "";
	internal int rank;
	internal int level;
	internal WeaponStat[] level_stats;
	
	internal float range			= 10.0f;	// how far we can shoot
	internal float vertical_range	= 0.5f;		// vertical range that the bullet can hit
	internal float damage			= 1.0f;		// bullet damage
	internal float radius 			= 0f;		// possible splash damage

	internal float time_to_target	= -1.0f;	// time to target
	internal float reload_time		= 5.0f;		// us how fast we can reload
	internal float burst_wait		= 0.0f;		// how long to wait between burst
	internal float burst_wait_cover	= 0.0f;		// how long to wait between burst if in cover
	
	internal int burst_amount 		= 1;		// how many shots for each burst
							
	internal int burst_amount_cover	= 1;		// how many shots for each burst if in cover
	internal float bullets_per_minute	= 500; 	// how fast we can shoot
	internal float aiming_time		= 0.5f;		// how long does it take to aim. length of the aiming sequence
	internal int magazine_size		= 30;		// how many bullets before reload

	internal AudioClip[] soundClips	= null;		// sound fx, array as we can have random sounds
	
	/// <summary>
	/// Seconds between shots: 500 bullets per minute gives 60 / 500 = 0.12 s.
	/// </summary>
	internal float shootStep { get { return 60.0f / bullets_per_minute; } }
	
	/// <summary>
	/// Each field missing from json takes the value from previous, or the field default when
	/// previous is null. Rank and level never inherit and default to -1.
	/// </summary>
	public WeaponStat(JSONObject json, WeaponStat previous)
	{
		if (!json) return;
		
		name				= json.GetString("name", 				previous ? previous.name 			: name);
		rank				= json.GetInt("rank", -1);
		level				= json.GetInt("level", -1);
		range				= json.GetFloat("range", 				previous ? previous.range			: range);
		vertical_range		= json.GetFloat("vertical_range", 		previous ? previous.vertical_range	: vertical_range);
		damage				= json.GetFloat("damage", 				previous ? previous.damage			: damage);
		radius				= json.GetFloat("radius", 				previous ? previous.radius			: radius);
		time_to_target		= json.GetFloat("time_to_target", 		previous ? previous.time_to_target	: time_to_target);
		reload_time			= json.GetFloat("reload_time", 			previous ? previous.reload_time		: reload_time);
		aiming_time			= json.GetFloat("aiming_time", 			previous ? previous.aiming_time		: aiming_time);
		
		burst_amount		= json.GetInt("burst_amount", 			previous ? previous.burst_amount		: burst_amount);
		burst_wait			= json.GetFloat("burst_wait", 			previous ? previous.burst_wait		: burst_wait);
		burst_amount_cover	= json.GetInt("burst_amount_cover", 	previous ? previous.burst_amount_cover		: burst_amount_cover);
		burst_wait_cover	= json.GetFloat("burst_wait_cover", 	previous ? previous.burst_wait_cover	: burst_wait_cover);

		bullets_per_minute	= json.GetFloat("bullets_per_minute", 	previous ? previous.bullets_per_minute: bullets_per_minute);
		magazine_size		= json.GetInt("magazine_size", 			previous ? previous.magazine_size	: magazine_size );
		
		// Clips are loaded by resource path. When sounds is absent, this entry shares the previous
		// entry's array.
		JSONObject sounds = json.GetField("sounds");
		if (sounds)
		{
			soundClips = new AudioClip[sounds.Count];
			for (int i = 0; i < soundClips.Length; i++)
				soundClips[i] = Resources.Load<AudioClip>(sounds[i].str);
		}
		else if (previous)
			soundClips = previous.soundClips;
		
		JSONObject levels = json.GetField("level_stats");
		if (levels)
		{
			level_stats = new WeaponStat[levels.Count];
			// Each level entry inherits from the one built just before it, so values carry down
			// the chain. For example, if level 1 sets damage to 2 and level 2 omits damage, level
			// 2 also has damage 2.
			WeaponStat p = this;
			for (int i = 0; i < levels.Count; i++) {
				JSONObject j = levels [i];
				WeaponStat s = new WeaponStat (j, p);
				level_stats [i] = s;
				p = s;
			}
		}
	}
	
	internal AudioClip GetSoundClip()
	{
		if (soundClips == null || soundClips.Length == 0) return null;
		int randomClip = Random.Range(0, soundClips.Length);
		return soundClips[randomClip];
	}
	
	public static int SortWeaponsByRankAndLevel(WeaponStat a, WeaponStat b)
	{
		// Entries with a negative rank or level sort after valid ones. Otherwise rank orders first
		// and level breaks ties.
		if (a.rank < 0 || a.level < 0)
			return 1;
		else if (b.rank < 0 || b.level < 0)
			return -1;
		
		if (a.rank != b.rank)
			return a.rank.CompareTo(b.rank);
		else
			return a.level.CompareTo(b.level);
	}
	
	/// <summary>
	/// Lets a WeaponStat be tested as a condition, as in if (previous), meaning it is not null.
	/// </summary>
	public static implicit operator bool(WeaponStat o)
	{
		return o != null;
	}
}
}
