/*
 * Runs one networked squad: its synchronized identity (name, XP, index, team, unit type, rank and
 * level), its spawned characters, its selection highlight and an energy value that refills on the
 * server. The server spawns a squad object with type, rank and level already set, and the owning
 * client's OnStartAuthority then asks the server through CmdSpawnCharacters to create the
 * characters. SyncVar hooks and RefreshData copy name, team colour and movement into the GUI
 * health bar chosen by playerIndex. Selection state is shared across every live squad through the
 * static allInstances list and selectedInstance. The Call, Invoke and Network members carry
 * commands and SyncVar changes between client and server.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CharacterModule;


public class Squad : NGNetworkBehaviour
{
    /// <summary>
    /// Set in OnStartLocalPlayer to the locally controlled squad; team checks in selection and
    /// tutorial tagging compare against it.
    /// </summary>
    public static Squad playerInstance;
    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable, so it holds only enabled squads; SetSelected
    /// walks it to clear every other highlight.
    /// </summary>
    public static List<Squad> allInstances = new List<Squad>();

    /// <summary>
    /// Each hook below assigns its own field, because with a UNET hook the client's field is not
    /// written automatically.
    /// </summary>
    [SyncVar(hook = "OnNameChanged")]
    public string playerName = string.Empty;
    [SyncVar(hook = "OnXPChanged")]
    public int playerXP = -1;
    [SyncVar(hook = "OnIndexChanged")]
    public int playerIndex = -1;
    [SyncVar(hook = "OnTeamChanged")]
    public int team = -1;

    [SyncVar]
    internal bool isAuthorSquad = false;
    [SyncVar]
    internal bool isBot = false;
    [SyncVar]
    internal CharacterManager.CharacterTypes Type = CharacterManager.CharacterTypes.NONE;
    [SyncVar]
    internal int Rank;
   
    [SyncVar]
    internal int Level;

    [SerializeField]
    internal Vector3[] characterSlots;
    /// <summary>
    /// Indexed by squad slot; a slot stays null when its prefab fails to load, so readers check
    /// each entry.
    /// </summary>
    internal Character[] characters;
    internal SquadCamera playerCamera;
    [SerializeField]
    internal SquadShootAI shootAI;
    [SerializeField]
    internal SquadMovement movement;

    bool selected = false;
    /// <summary>
    /// Only a squad whose selected flag is true stays here; SetSelected clears it otherwise.
    /// </summary>
    internal static Squad selectedInstance = null;
    /// <summary>
    /// count also carries the bot flag: a negative count spawns bot characters, and its absolute
    /// value is the number requested.
    /// </summary>
    public struct CharData
    {
        public int count;
        public CharacterManager.CharacterTypes characterType;
        public int rank;
        public int level;
    }

    /// <summary>
    /// Valid only when the slot-0 character exists and has stats; later slots are not checked.
    /// </summary>
    public bool isCharacterValid
    {
        get
        {
            if (characters == null || characters.Length==0) return false;
            if (characters[0] == null || characters[0].CharacterStat == null) return false;
            return true;
        }
    }
    /// <summary>
    /// A selected flag counts only while a local player exists and shares this squad's team.
    /// </summary>
    internal bool IsSelected()
    {
        return selected && playerInstance && team==playerInstance.team;
    }
    /// <summary>
    /// Squads on another team than the local player's are ignored, so an enemy can never be
    /// selected.
    /// </summary>
    internal void SetSelected(bool b)
    {
        if (playerInstance && team != playerInstance.team) return;

        // Every squad is cleared first, so at most one squad stays highlighted after the call.
        foreach (Squad squad in allInstances)
        {
            squad.HideRangeIndicator();
            squad.HideLinePath();
            squad.selected = false;
        }

        selected = b; 
        if (b)
        {
            ShowRangeIndicator();
            ShowLinePath();
            selectedInstance = this;
        }
        // Covers SetSelected(false) on the current selection: with b false nothing is reassigned,
        // so the stale reference is cleared here.
        if (selectedInstance && !selectedInstance.selected)
        {
            selectedInstance = null;
        }
    }
    /// <summary>
    /// Besides the synced name, the server renames the GameObject, e.g. "Alpha" becomes
    /// "Alpha_Squad".
    /// </summary>
    [Command]
    public void CmdNameChange(string value)
    {
        playerName = value;
        name = value + "_Squad";
    }
    [Command]
    public void CmdIndexChange(int value)
    {
        NetworkplayerIndex = value;
    }
    [Command]
    public void CmdTeamChange(int value)
    {
        Networkteam = value;
    }

    /// <summary>
    /// With match authority this client also pushes the name to the team entry in MatchManager
    /// before refreshing the health bar.
    /// </summary>
    void OnNameChanged(string value)
    {
        playerName = value;
        if (MatchManager.instance && MatchManager.instance.hasAuthority)
        {
            MatchManager.instance.CallCmdSetTeamName(team, playerName);
        }
        RefreshData();
    }
    void OnXPChanged(int value)
    {
        playerXP = value;
        if (MatchManager.instance && MatchManager.instance.hasAuthority)
        {
            MatchManager.instance.CallCmdSetTeamXP(team, playerXP);
        }
        RefreshData();
    }
    void OnIndexChanged(int value)
    {
        playerIndex = value;
        RefreshData();
    }

    void OnTeamChanged(int value)
    {
        team = value;
        // A squad of units is the tutorial's player or enemy squad once its team is known.
        if (team >= 0 && Type != CharacterManager.CharacterTypes.NONE && !GetComponent<TutorialElement>())
            gameObject.AddComponent<TutorialElement>().descriptor = new TutorialElementDescriptor { element = playerInstance && team == playerInstance.team ? eHLElement.PLAYER_SQUAD : eHLElement.ENEMY_SQUAD };
        RefreshData();
    }
    /// <summary>
    /// Does nothing until an index is assigned (-1 means none); the index selects a GUI health bar,
    /// which gets the name, the team colour and this squad's movement for its line path.
    /// </summary>
    internal void RefreshData()
    {
        if (playerIndex != -1)
        {
            HealthBar targetHealthBar = GUIManager.instance.playerHealth[playerIndex];
            if (targetHealthBar)
            {
                if (targetHealthBar.playerName)
                {
                    targetHealthBar.playerName.text = playerName;
                }
                if (targetHealthBar.healthBarFill)
                {
                    targetHealthBar.healthBarFill.color = MatchManager.GetTeamColor(team);
                }
                targetHealthBar.targetSquad = this;
                LinePath linePath = targetHealthBar.GetComponent<LinePath>();
                if (linePath)
                    linePath.squadMovement = movement;
            }
        }
    }

    /// <summary>
    /// Ratio of summed health to summed max health over non-null characters, e.g. max 1000 + 1000
    /// with health 500 + 1000 gives 0.75; no array or zero total max returns 1.
    /// </summary>
    public float healthPercentage
    {
        get
        {
            if (characters == null)
            {
                return 1;
            }
            float maxHealth = 0;
            float health = 0;

            for (int i = 0; i < characters.Length; i++)
            {
                Character c = characters[i];
                if (c == null)
                {
                    continue;
                }
                maxHealth += c.maxHealth;
                health += c.health;
            }
            return maxHealth > 0 ? health / maxHealth : 1;
        }
    }
    [SyncVar(hook = "OnEnergyChanged")]
    public float energy;
    void OnEnergyChanged(float value)
    {
        energy = value;
    }
    /// <summary>
    /// Energy climbs linearly to a cap of 1; with energyAccumulationTime 10 the rate is 0.1 per
    /// second, and with skillLevel 0 the factor 1 + 0.2 * 0 leaves it unchanged.
    /// </summary>
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;   
        float maxEnergyPerSecond = 1 / Loader.instance.energyAccumulationTime;
        int skillLevel = 0;
        maxEnergyPerSecond *= 1 + 0.2f * skillLevel;
        energy = Mathf.Min(1, energy + Time.deltaTime * maxEnergyPerSecond);
    }

    RangeIndicator m_RangeIndicator;
    /// <summary>
    /// Fills the AI and movement references from sibling components when they were not assigned in
    /// the inspector.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!shootAI)
        {
            shootAI = GetComponent<SquadShootAI>();
        }
        if (!movement)
        {
            movement = GetComponent<SquadMovement>();
        }
    }
    /// <summary>
    /// Team 0 or below picks the Player01 camera and higher teams Player02; every other camera
    /// whose name contains "Main" is deactivated.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        playerInstance = this;

        string cameraName = playerInstance && playerInstance.team > 0 ? "Main Camera (Player02)" : "Main Camera (Player01)";
        Camera[] cams = FindObjectsOfType<Camera>();
        foreach (Camera cam in cams)
        {
            if (!cam.name.Contains("Main")) continue;
            cam.gameObject.SetActive(cam.name.Contains(cameraName));
        }
    }
    /// <summary>
    /// The hooks are called by hand so the owner applies the values that arrived with the spawn,
    /// including tutorial tagging and health bar setup.
    /// </summary>
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        OnTeamChanged(team);
        OnNameChanged(playerName);
        OnIndexChanged(playerIndex);
        
        
        // Only a squad with a unit type asks for characters; isBot turns into count -1 and a human
        // squad into count 1.
        if (!isAuthorSquad)
        {
            if (Type != CharacterManager.CharacterTypes.NONE)
            {
                CharData data;
                data.count = isBot ? -1 : 1;
                data.characterType = Type;
                data.rank = Rank;
                data.level = Level;

                var ownerId = playerInstance ? playerInstance.netId : NetworkInstanceId.Invalid;
                CmdSpawnCharacters(data, ownerId);
            }
        }
        
        // Selection is deferred slightly rather than done inside the authority callback.
        Invoke("SelectMe", 0.1f);
    }
    void SelectMe()
    {
        SetSelected(true);
    }
    /// <summary>
    /// Re-applies the current team, name and index on the server so the index and team setters run
    /// their hooks on a host and mark the values for sync.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        CmdTeamChange(team);
        CmdNameChange(playerName);
        CmdIndexChange(playerIndex);
    }
    /// <summary>
    /// True as soon as any non-null character reports alive; an empty or missing array is dead.
    /// </summary>
    internal bool isAlive
    {
        get
        {
            int squadCount = characters == null ? 0 : characters.Length;
            for (int i = 0; i < squadCount; i++)
            {
                Character c = characters[i];
                if (c && c.isAlive)
                    return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Runs on the server and builds one character per slot from the Resources prefab named after
    /// the type, placing each at its slot offset in squad space.
    /// </summary>
    [Command]
    public void CmdSpawnCharacters(CharData data, NetworkInstanceId ownerId)
    {
        CharacterManager.CharacterTypes ctype = data.characterType;
        int rank = data.rank;
        int level = data.level;


        int count = data.count;
        bool isBot = count < 0;


        int slotCount = characterSlots == null ? 0 : characterSlots.Length;
        // The count is widened to long before Abs so int.MinValue cannot overflow, then capped by
        // the slot count: -1 with three slots gives one bot character, and zero slots give none.
        count = (int)System.Math.Min(System.Math.Abs((long)count), slotCount);
        
        // The array is reallocated only when its length differs, so existing entries are
        // overwritten slot by slot.
        if (characters == null || characters.Length != count)
        {
            characters = new Character[count];
        }

        for (int i = 0; i < count; i++)
        {
            GameObject pfb = Resources.Load<GameObject>("Characters/" + ctype.ToString());
            if (!pfb)
            {
                Debug.LogError("Couldn't load prefab Characters/" + ctype.ToString());
                continue;
            }
            GameObject go = Instantiate(pfb);
            // Bot characters lose local player authority because no client will own them.
            if (isBot) 
            {
                NetworkIdentity nid = go.GetComponent<NetworkIdentity>();
                nid.localPlayerAuthority = false;
            }
            Transform t = go.transform;
            Vector3 pos = cachedTransform.TransformPoint(characterSlots[i]);
            // Paratroopers are placed at height 260 instead of the slot height.
            if (ctype == CharacterManager.CharacterTypes.PARATROOPER)
            {
                pos.y = 260;
            }
            t.position = pos;
            t.rotation = cachedTransform.rotation;
            Character c = go.GetComponent<Character>();
            c.characterName = playerName + "_Character_" + ctype.ToString();
            c.squadId = netId;
            c.squadSlot = i;
            c.realPosition = t.position;
            c.realRotation = t.rotation;
            c.characterType = ctype;
            // Falls back to 1000 health when no stats exist for this type, rank and level.
            float maxHealth = 1000;
            CharacterStat stats = CharacterManager.GetCharacterStats(ctype, rank, level);
            if (stats != null)
            {
                maxHealth = stats.MaxHealth;
            }
            c.characterLevel = level;
            c.characterRank = rank;

            c.health = maxHealth;
            characters[i] = c;

            if (isBot)
            {
                NetworkServer.Spawn(go);
            }
            else
            {
                // Authority goes to the connection that owns ownerId's object when it is found on
                // the server, otherwise to the client that sent the command.
                var owner = NetworkServer.FindLocalObject(ownerId);
                if (owner)
                {
                    NetworkServer.SpawnWithClientAuthority(go, owner);
                }
                else
                {
                    NetworkServer.SpawnWithClientAuthority(go, connectionToClient);
                }
            }
        }
    }
    /// <summary>
    /// Moves the character in fromSlot into the leader slot 0; slot 0 itself is a no-op.
    /// </summary>
    internal void SwitchLeader(int fromSlot)
    {
        if (!hasAuthority)
        {
            return;
        }
        if (fromSlot == 0)
        {
            return;
        }
        SwitchCharacters(fromSlot, 0);
    }

    /// <summary>
    /// Only the owner may swap; out-of-range slots are ignored.
    /// </summary>
    internal void SwitchCharacters(int fromSlot, int toSlot)
    {
        if (!hasAuthority)
        {
            return;
        }
        int charCount = characters.Length;
        if (fromSlot < 0 || toSlot < 0)
        {
            return;
        }

        if (fromSlot >= charCount || toSlot >= charCount)
        {
            return;
        }
        // After swapping the array entries each character is told its new slot, the incoming
        // character takes the outgoing one's pose and is shown, the other is hidden, and the shown
        // one's AI starts again.
        Character from = characters[fromSlot];
        Character to = characters[toSlot];
        characters[toSlot] = from;
        characters[fromSlot] = to;
        from.CallCmdSetSlot(toSlot);
        to.CallCmdSetSlot(fromSlot);
        from.cachedTransform.position = to.cachedTransform.position;
        from.cachedTransform.rotation = to.cachedTransform.rotation;
        from.cachedGameObject.SetActive(true);
        to.cachedGameObject.SetActive(false);

        from.characterAi.StartThinking();
    }
    internal void OnEnable()
    {
        allInstances.Add(this);
    }
    /// <summary>
    /// Leaves the shared list, and on the server also destroys all character objects, since they
    /// are separate networked objects not parented to the squad.
    /// </summary>
    internal void OnDisable()
    {
        allInstances.Remove(this);
        if (isServer && characters != null)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                if (characters[i] != null)
                    Destroy(characters[i].gameObject);
            }
            characters = null;
        }
    }
    /// <summary>
    /// Drops the current selection, then asks the server to deploy; count stays 0 because
    /// CmdSpawnSquadAt does not read it.
    /// </summary>
    public void SpawnSquadAt(PlayerUnitsModule.PlayerUnit unit, Vector3 position, Vector3 waypoint)
    {
        if (selectedInstance)
        {
            selectedInstance.SetSelected(false);
        }
        CharData data = default(CharData);
        data.characterType = unit.Type;
        data.rank = unit.Rank;
        data.level = unit.Level;

        CmdSpawnSquadAt(data, position, waypoint, netId);
    }
    /// <summary>
    /// Maps 0 to 8 onto the listed types in order, e.g. 5 gives PARATROOPER; any other value logs
    /// an error and yields NONE.
    /// </summary>
    public static CharacterManager.CharacterTypes IntToCharacterType(int type)
    {
        switch (type)
        {
            case 0:
                return CharacterManager.CharacterTypes.LIGHT_INFANTRY;
            case 1:
                return CharacterManager.CharacterTypes.MORTAR;
            case 2:
                return CharacterManager.CharacterTypes.HEAVY_INFANTRY;
            case 3:
                return CharacterManager.CharacterTypes.BAZOOKA;
            case 4:
                return CharacterManager.CharacterTypes.M4_SHERMAN;
            case 5:
                return CharacterManager.CharacterTypes.PARATROOPER;
            case 6:
                return CharacterManager.CharacterTypes.RANGER;
            case 7:
                return CharacterManager.CharacterTypes.SNIPER;
            case 8:
                return CharacterManager.CharacterTypes.HEAVY_MG;
        }
        Debug.LogError("IntToCharacterType: Invalid character type " + type);
        return CharacterManager.CharacterTypes.NONE;
    }
    /// <summary>
    /// The server charges the deploy cost from the manpower of this squad's playerIndex and stops
    /// without spawning when stats are missing or manpower is short.
    /// </summary>
    [Command]
    public void CmdSpawnSquadAt(CharData data, Vector3 position, Vector3 waypoint, NetworkInstanceId ownerId)
    {
        if (!NetworkServer.active)
            return;
        CharacterManager.CharacterTypes ctype = data.characterType;
        int rank = data.rank;
        int level = data.level;


        CharacterStat stats = CharacterManager.GetCharacterStats(ctype, rank, level);
        if (stats == null)
            return;
        int deployCost = stats.Deploycost;
        if (MatchManager.instance.GetManPower(playerIndex) < deployCost)
        {
            return;
        }
        MatchManager.instance.RemoveManPower(playerIndex, deployCost);
        // The new squad faces -90 degrees on Y when spawned at positive x and +90 degrees
        // otherwise.
        Quaternion rotation = position.x > 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0); 
        var go = Instantiate(NGNetworkManager.instance.playerPrefab, position, rotation);
        go.name = "PlayerSquad_" + (int)ctype;
        var squad = go.GetComponent<Squad>();
        var count = 1;
        squad.characters = new Character[count];
        SquadMovement sMov = go.GetComponent<SquadMovement>();
        if (sMov)
        {
            sMov.wantedPosition = waypoint;
        }

        // Type, rank and level are set before spawning so they travel with the spawn state; the
        // owner's OnStartAuthority then requests the characters from them.
        squad.Type = ctype;
        squad.Rank = rank;
        squad.Level = level;
        var owner = NetworkServer.FindLocalObject(ownerId);
        if (owner)
        {
            NetworkServer.SpawnWithClientAuthority(go, owner);
        }
        else
        {
            NetworkServer.SpawnWithClientAuthority(go, connectionToClient);
        }
        // The new squad inherits this squad's team, and its index is set from that same team
        // value.
        squad.CmdTeamChange(team);
        squad.playerIndex = this.team;
        squad.CmdIndexChange(this.team);
        squad.SetSelected(true);
    }

    /// <summary>
    /// The range indicator is taken lazily from the slot-0 character and cached for both Show and
    /// Hide.
    /// </summary>
    internal void ShowRangeIndicator()
    {
        if (!m_RangeIndicator && characters != null && characters[0] != null)
        {
            m_RangeIndicator = characters[0].rangeIndicator;
        }
        if (m_RangeIndicator)
        {
            m_RangeIndicator.ShowBar();
        }
    }
    internal void HideRangeIndicator()
    {
        if (!m_RangeIndicator && characters != null && characters[0] != null)
        {
            m_RangeIndicator = characters[0].rangeIndicator;
        }
        if (m_RangeIndicator)
        {
            m_RangeIndicator.HideBar();
        }
    }
    /// <summary>
    /// Show and Hide toggle the movement trail object through NGUITools; without movement or a
    /// trail they do nothing.
    /// </summary>
    internal void ShowLinePath()
    {
        if (movement && movement.trail)
        {
            NGUITools.SetActive(movement.trail.gameObject, true);
        }
    }
    internal void HideLinePath()
    {
        if (movement && movement.trail)
        {
            NGUITools.SetActive(movement.trail.gameObject, false);
        }
    }

    /// <summary>
    /// Links each command identifier to its handler so incoming command messages for this type
    /// reach the right Invoke method.
    /// </summary>
    static Squad()
    {
        NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdIndexChange, InvokeCmdCmdIndexChange);
        NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdTeamChange, InvokeCmdCmdTeamChange);
        NetworkCRC.RegisterBehaviour("Squad", 0);
    }

    /// <summary>
    /// Server-side entry for a received command: the packed unsigned value is cast back to int, so
    /// -1 sent as 0xFFFFFFFF arrives as -1 again.
    /// </summary>
    protected static void InvokeCmdCmdIndexChange(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdIndexChange called on client.");
            return;
        }
        ((Squad)obj).CmdIndexChange((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdTeamChange(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTeamChange called on client.");
            return;
        }
        ((Squad)obj).CmdTeamChange((int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// On a host the command runs in place; a remote client writes a command message with the
    /// identifier, its netId and the value and sends it on channel 0.
    /// </summary>
    public void CallCmdIndexChange(int value)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdIndexChange called on server.");
            return;
        }

        if (isServer)
        {
            CmdIndexChange(value);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdIndexChange);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)value);
        SendCommandInternal(networkWriter, 0, "CmdIndexChange");
    }

    public void CallCmdTeamChange(int value)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdTeamChange called on server.");
            return;
        }

        if (isServer)
        {
            CmdTeamChange(value);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdTeamChange);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)value);
        SendCommandInternal(networkWriter, 0, "CmdTeamChange");
    }

    /// <summary>
    /// On a host the hook is called directly because no sync message comes back to the local
    /// client; the guard flag stops nested setter calls from running the hook again.
    /// </summary>
    public string NetworkplayerName
    {
        get
        {
            return playerName;
        }
        [param: In]
        set
        {
            string finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnNameChanged(value);
                syncVarHookGuard = false;
            }
            // Each synced field uses its own bit in the dirty mask, so the UNET serializer sends
            // only the fields that changed.
            SetSyncVar(finalValue, ref playerName, 1u);
        }
    }

    public int NetworkplayerXP
    {
        get
        {
            return playerXP;
        }
        [param: In]
        set
        {
            int finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnXPChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref playerXP, 2u);
        }
    }

    public int NetworkplayerIndex
    {
        get
        {
            return playerIndex;
        }
        [param: In]
        set
        {
            int finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnIndexChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref playerIndex, 4u);
        }
    }

    public int Networkteam
    {
        get
        {
            return team;
        }
        [param: In]
        set
        {
            int finalValue = value;
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnTeamChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(finalValue, ref team, 8u);
        }
    }

    /// <summary>
    /// Fields without hooks only store the value and mark their dirty bit.
    /// </summary>
    public bool NetworkisAuthorSquad
    {
        get
        {
            return isAuthorSquad;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref isAuthorSquad, 16u);
        }
    }

    public bool NetworkisBot
    {
        get
        {
            return isBot;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref isBot, 32u);
        }
    }

    public CharacterManager.CharacterTypes NetworkType
    {
        get
        {
            return Type;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref Type, 64u);
        }
    }

    public int NetworkRank
    {
        get
        {
            return Rank;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref Rank, 128u);
        }
    }

    public int NetworkLevel
    {
        get
        {
            return Level;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref Level, 256u);
        }
    }

    /// <summary>
    /// Command identifiers that must agree between the sending Call methods and the handlers
    /// registered in the static constructor.
    /// </summary>
    static int kCmdCmdIndexChange = 1406476548;
    static int kCmdCmdTeamChange = -1617964315;
}
