using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using CharacterModule;
using WeaponModule;

/// <summary>
/// One unit of a squad. It walks to its squad's slot, shoots through its CharacterAI, and on the
/// server loses health to enemy fire; at zero health it is dead and no longer a target.
/// </summary>
public class Character : NGNetworkBehaviour
{
    public static List<Character> allInstances = new List<Character>();

    [SyncVar]
    public string characterName;
    [SyncVar]
    public NetworkInstanceId squadId;
    [SyncVar]
    public int squadSlot;
    [SyncVar]
    public CharacterManager.CharacterTypes characterType;
    [SyncVar]
    public int characterRank;
    [SyncVar]
    public int characterLevel;
    [SyncVar]
    public float health;

    internal Vector3 realPosition;
    internal Quaternion realRotation;

    [SerializeField]
    internal Weapon _weapon;
    [SerializeField]
    internal Collider coll;
    [SerializeField]
    internal NavMeshAgent navAgent;

    internal Squad squad;
    internal CharacterAI characterAi;
    internal RangeIndicator rangeIndicator;
    MinimapDot m_MinimapDot;

    CharacterModule.CharacterStat m_Stat;
    WeaponModule.WeaponStat m_WeaponStat;
    Parachute m_Parachute;

    public int team
    {
        get { return squad ? squad.team : -1; }
    }

    public bool isAlive
    {
        get { return health > 0f; }
    }

    /// <summary>
    /// The health the squad gave at spawn: the stat's, or 1000 without one.
    /// </summary>
    public float maxHealth
    {
        get { return CharacterStat ? CharacterStat.MaxHealth : 1000f; }
    }

    public float healthPercentage
    {
        get { return health / maxHealth; }
    }

    public CharacterModule.CharacterStat CharacterStat
    {
        get
        {
            if (m_Stat == null)
                m_Stat = CharacterManager.GetCharacterStats(characterType, characterRank, characterLevel);
            return m_Stat;
        }
    }

    public WeaponModule.WeaponStat weaponStats
    {
        get
        {
            if (m_WeaponStat == null && CharacterStat && WeaponManager.instance)
                m_WeaponStat = WeaponManager.instance.GetWeaponStats(CharacterStat.Weapon, CharacterStat.Rank, CharacterStat.Level);
            return m_WeaponStat;
        }
    }

    static Character()
    {
        NetworkBehaviour.RegisterCommandDelegate(typeof(Character), kCmdCmdSetSlot, InvokeCmdCmdSetSlot);
        NetworkCRC.RegisterBehaviour("Character", 0);
    }

    void Awake()
    {
        if (!coll) coll = GetComponent<Collider>();
        if (!navAgent) navAgent = GetComponent<NavMeshAgent>();
    }

    void OnEnable()
    {
        allInstances.Add(this);
    }

    void OnDisable()
    {
        allInstances.Remove(this);
    }

    void OnDestroy()
    {
        if (rangeIndicator)
            Destroy(rangeIndicator.gameObject);
        if (m_MinimapDot)
            Destroy(m_MinimapDot.gameObject);
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(characterName))
            name = characterName;

        // Join the squad at this slot.
        GameObject squadObj = isServer ? NetworkServer.FindLocalObject(squadId) : ClientScene.FindLocalObject(squadId);
        squad = squadObj ? squadObj.GetComponent<Squad>() : null;
        if (squad)
        {
            if (squad.characters == null || squad.characters.Length <= squadSlot)
                System.Array.Resize(ref squad.characters, squadSlot + 1);
            squad.characters[squadSlot] = this;
        }

        // A weapon not placed in the view comes from the weapon manager's list.
        if (!_weapon)
            _weapon = GetComponentInChildren<Weapon>();
        if (!_weapon && CharacterStat && WeaponManager.instance)
        {
            _weapon = WeaponManager.instance.GetWeapon(CharacterStat.Weapon);
            if (_weapon)
            {
                _weapon.cachedTransform.parent = cachedTransform;
                _weapon.cachedTransform.ResetLocal();
            }
        }
        if (_weapon)
            _weapon.character = this;

        if (GUIManager.instance && weaponStats)
        {
            rangeIndicator = GUIManager.instance.AddRangeIndicator(null, Vector3.zero);
            rangeIndicator.target = cachedTransform;
            rangeIndicator.targetCharacter = this;
            rangeIndicator.SetRange(weaponStats.range);
        }
        if (GUIManager.instance)
            m_MinimapDot = GUIManager.instance.AddMinimapDot(this);

        // Dropped from the air (paratroopers): a parachute brings it down.
        if (cachedTransform.position.y > 0.5f)
        {
            m_Parachute = new GameObject("Parachute").AddComponent<Parachute>();
            m_Parachute.parent = this;
        }

        if (navAgent && CharacterStat)
            navAgent.speed = CharacterStat.MovementSpeed;

        characterAi = GetComponent<CharacterAI>();
        if (!characterAi)
            characterAi = gameObject.AddComponent<CharacterAI>();
        characterAi.character = this;
        if (isServer)
            characterAi.StartThinking();
    }

    void Update()
    {
        // Walks to its squad's slot through its agent (or stands on it without one), except while
        // falling or dead.
        if (!squad || !isAlive || m_Parachute)
            return;

        Transform squadTransform = squad.cachedTransform;
        // The lead turns its standing squad toward the nearest enemy in range, so one beside or
        // behind comes into the field of view (off while a turret or moving fire aims instead).
        SquadShootAI ai = squad.shootAI;
        if (squadSlot == 0 && ai && ai.hasAuthority && ai.rotateTowardsTarget && ai.hasTarget && squad.movement && squad.movement.wantedDirection == Vector3.zero && CharacterStat)
        {
            Vector3 dir = ai.closestTarget.transform.position - cachedTransform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude > 0.0001f)
                squadTransform.rotation = Quaternion.RotateTowards(squadTransform.rotation, Quaternion.LookRotation(dir), CharacterStat.RotationSpeed * Time.deltaTime);
        }
        realPosition = squadTransform.TransformPoint(squad.characterSlots[squadSlot]);
        realRotation = squadTransform.rotation;
        if (navAgent)
            navAgent.SetDestination(realPosition);
        else
            cachedTransform.position = realPosition;
        cachedTransform.rotation = realRotation;
    }

    /// <summary>
    /// Fires one shot at target; on the server the hit lands after the weapon's time to target, on
    /// the target alone or, with a radius, on every enemy within it.
    /// </summary>
    internal void Shoot(Character target)
    {
        if (_weapon)
            _weapon.Shoot();

        if (isServer)
            StartCoroutine(Hit(target, target.cachedTransform.position, weaponStats));
    }

    IEnumerator Hit(Character target, Vector3 position, WeaponModule.WeaponStat stat)
    {
        if (stat.time_to_target > 0f)
            yield return new WaitForSeconds(stat.time_to_target);

        if (stat.radius <= 0f)
        {
            if (target)
                target.TakeDamage(stat.damage);
            yield break;
        }

        for (int i = allInstances.Count - 1; i >= 0; i--)
        {
            Character c = allInstances[i];
            if (c && c.team != team && Vector3.Distance(c.cachedTransform.position, position) <= stat.radius)
                c.TakeDamage(stat.damage);
        }
    }

    internal void TakeDamage(float damage)
    {
        if (!isAlive)
            return;

        health = Mathf.Max(0f, health - damage);
        if (!isAlive)
            allInstances.Remove(this);
    }

    [Command]
    public void CmdSetSlot(int slot)
    {
        squadSlot = slot;
    }

    protected static void InvokeCmdCmdSetSlot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetSlot called on client.");
            return;
        }
        ((Character)obj).CmdSetSlot((int)reader.ReadPackedUInt32());
    }

    public void CallCmdSetSlot(int slot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetSlot called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetSlot(slot);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetSlot);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)slot);
        SendCommandInternal(networkWriter, 0, "CmdSetSlot");
    }

    static int kCmdCmdSetSlot = -1262841557;
}
