/*
 * Builds one unit stat record from a JSON object and offers read-only accessors and random sound
 * picks. Fields missing from the JSON keep the defaults below. When a previous record is passed,
 * missing fields copy that record's values instead, except rank and level, which fall back to -1.
 * A level_stats array becomes a chain of nested records in which each inherits from the one before
 * it and the first inherits from this record, so a level entry only has to list what changes.
 */
using UnityEngine;

namespace CharacterModule
{
    public class CharacterStat
    {
        /// <summary>
        /// Defaults used when neither the JSON nor a previous record supplies a value.
        /// </summary>
        private CharacterManager.CharacterTypes _type = CharacterManager.CharacterTypes.NONE;
        private string _name = string.Empty;
        private string _description = string.Empty;
        private int _deployCost = -1;
        /// <summary>
        /// -1 marks a record that has no rank or level of its own.
        /// </summary>
        private int _rank = -1;
        private int _level = -1;
        private float _maxHealth = 100f;
        private int _fuseExp = 0;
        private int _fuseCost = 0;
        private int _requiredExp = 1000;
        private float _movementSpeed = 5f;
        private float _movementSpeedWhileShooting = 0f;
        private float _accelerationSpeed = 15f;
        private float _decelerationSpeed = 60f;
        private float _rotationSpeed = 45f;
        private float _rotationAccelerationSpeed = 45f;
        private float _agentRadius = 0.5f;
        private string _weapon = "MG42";

        /// <summary>
        /// These stay null when the JSON has no sound list and no previous record supplies one; the
        /// Get*SoundClip methods treat null and empty alike.
        /// </summary>
        internal AudioClip[] idleSoundClips;
        internal AudioClip[] moveSoundClips;
        internal AudioClip[] deploySoundClips;
        /// <summary>
        /// Null unless the JSON has a level_stats field; CharacterManager.GetCharacterStats
        /// searches these alongside the top-level records.
        /// </summary>
        internal CharacterStat[] level_stats;

        internal CharacterStat(JSONObject stat, CharacterStat previous)
        {
            // A null JSON object leaves every field at its default, and previous is ignored.
            if (!stat) {
                return;
            }

            _type = stat.GetEnum("unit_type", (!previous ? _type : previous._type));
            _name = stat.GetString("name", (!previous ? _name : previous._name));
            _description = stat.GetString("description", (!previous ? _description : previous._description));
            _deployCost = stat.GetInt("deploy_cost", (!previous ? _deployCost : previous._deployCost));
            // Rank and level never inherit, so a record that omits them stays at -1 and is skipped
            // as a direct match by CharacterManager.GetCharacterStats.
            _rank = stat.GetInt("rank", -1);
            _level = stat.GetInt("level", -1);
            _maxHealth = stat.GetFloat("max_health", (!previous ? _maxHealth : previous._maxHealth));
            _fuseExp = stat.GetInt("fuse_xp", (!previous ? _fuseExp : previous._fuseExp));
            _fuseCost = stat.GetInt("fuse_cost", (!previous ? _fuseCost : previous._fuseCost));
            _requiredExp = stat.GetInt("xp_required", (!previous ? _requiredExp : previous._requiredExp));
            _movementSpeed = stat.GetFloat("movement_speed", (!previous ? _movementSpeed : previous._movementSpeed));
            _movementSpeedWhileShooting = stat.GetFloat("movement_speed_while_shooting", (!previous ? _movementSpeedWhileShooting : previous._movementSpeedWhileShooting));
            _accelerationSpeed = stat.GetFloat("acceleration_speed", (!previous ? _accelerationSpeed : previous._accelerationSpeed));
            _decelerationSpeed = stat.GetFloat("deceleration_speed", (!previous ? _decelerationSpeed : previous._decelerationSpeed));
            _rotationSpeed = stat.GetFloat("rotation_speed", (!previous ? _rotationSpeed : previous._rotationSpeed));
            _rotationAccelerationSpeed = stat.GetFloat("rotation_acceleration_speed", (!previous ? _rotationAccelerationSpeed : previous._rotationAccelerationSpeed));
            _agentRadius = stat.GetFloat("agent_radius", (!previous ? _agentRadius : previous._agentRadius));
            _weapon = stat.GetString("weapon", (!previous ? _weapon : previous._weapon));

            // A list that is present replaces the clips entirely. A missing one reuses the
            // previous record's array object, so both records share it. Resources.Load yields null
            // for a path with no asset, so entries can be null.
            JSONObject idleSounds = stat.GetField("idle_sounds");
            if (idleSounds) {
                idleSoundClips = new AudioClip[idleSounds.Count];
                for (int i = 0; i < idleSoundClips.Length; i++) {
                    idleSoundClips[i] = Resources.Load<AudioClip>(idleSounds[i].str);
                }
            } else if (previous) {
                idleSoundClips = previous.idleSoundClips;
            }

            JSONObject moveSounds = stat.GetField("move_sounds");
            if (moveSounds) {
                moveSoundClips = new AudioClip[moveSounds.Count];
                for (int i = 0; i < moveSoundClips.Length; i++) {
                    moveSoundClips[i] = Resources.Load<AudioClip>(moveSounds[i].str);
                }
            } else if (previous) {
                moveSoundClips = previous.moveSoundClips;
            }

            JSONObject deploySounds = stat.GetField("deploy_sounds");
            if (deploySounds) {
                deploySoundClips = new AudioClip[deploySounds.Count];
                for (int i = 0; i < deploySoundClips.Length; i++) {
                    deploySoundClips[i] = Resources.Load<AudioClip>(deploySounds[i].str);
                }
            } else if (previous) {
                deploySoundClips = previous.deploySoundClips;
            }

            JSONObject levelStats = stat.GetField("level_stats");
            if (levelStats) {
                level_stats = new CharacterStat[levelStats.Count];
                // Each level record inherits from the one built just before it. Example: the
                // parent has max_health 120, the first entry sets 130 and the second omits it, so
                // the second gets 130, not 120. Entries can carry their own level_stats and nest
                // further.
                CharacterStat prev = this;
                for (int i = 0, iMax = levelStats.Count; i < iMax; i++) {
                    CharacterStat levelStat = new CharacterStat(levelStats[i], prev);
                    level_stats[i] = levelStat;
                    prev = levelStat;
                }
            }
        }

        /// <summary>
        /// Accessors are read-only; values are fixed at construction.
        /// </summary>
        internal CharacterManager.CharacterTypes CharacterType { get { return _type; } }
        internal int Deploycost { get { return _deployCost; } }
        internal string Name { get { return _name; } }
        internal string Description { get { return _description; } }
        internal int Rank { get { return _rank; } }
        internal int Level { get { return _level; } }
        internal float MaxHealth { get { return _maxHealth; } }
        internal int FuseXP { get { return _fuseExp; } }
        internal int FuseCost { get { return _fuseCost; } }
        internal int RequiredXP { get { return _requiredExp; } }
        internal float MovementSpeed { get { return _movementSpeed; } }
        internal float MovementSpeedWhileShooting { get { return _movementSpeedWhileShooting; } }
        internal float AccelerationSpeed { get { return _accelerationSpeed; } }
        internal float DecelerationSpeed { get { return _decelerationSpeed; } }
        internal float RotationSpeed { get { return _rotationSpeed; } }
        internal float RotationAccelerationSpeed { get { return _rotationAccelerationSpeed; } }
        internal float AgentRadius { get { return _agentRadius; } }
        internal string Weapon { get { return _weapon; } }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so a 3-clip array yields index 0,
        /// 1 or 2; a null or empty array returns null.
        /// </summary>
        internal AudioClip GetIdleSoundClip()
        {
            if (idleSoundClips == null || idleSoundClips.Length == 0) {
                return null;
            }
            int idx = Random.Range(0, idleSoundClips.Length);
            return idleSoundClips[idx];
        }

        internal AudioClip GetMoveSoundClip()
        {
            if (moveSoundClips == null || moveSoundClips.Length == 0) {
                return null;
            }
            int idx = Random.Range(0, moveSoundClips.Length);
            return moveSoundClips[idx];
        }

        internal AudioClip GetDeploySoundClip()
        {
            if (deploySoundClips == null || deploySoundClips.Length == 0) {
                return null;
            }
            int idx = Random.Range(0, deploySoundClips.Length);
            return deploySoundClips[idx];
        }
        /// <summary>
        /// Lets callers write if (stat) as a null check, as the rest of these modules do.
        /// </summary>
        public static implicit operator bool(CharacterStat o) { return (o != null); }
    }
}
