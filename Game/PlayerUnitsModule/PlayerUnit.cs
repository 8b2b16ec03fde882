/*
 * Holds one owned unit's id, rank, level, experience, battle deck slot and type. A unit is built
 * either from server JSON or as a fixed tutorial unit, and a comparison orders units.
 */
using UnityEngine;
using CharacterModule;

namespace PlayerUnitsModule
{
    public class PlayerUnit
    {
        internal string _id = string.Empty;
        internal int _rank = 1;
        internal int _level = 1;
        internal int _experience = 0;
        /// <summary>
        /// -1 means the unit is not in the battle deck; PlayerUnitsManager.GetPlayerUnitInBattle
        /// relies on this.
        /// </summary>
        internal int _battleDeckPosition = -1;
        internal CharacterManager.CharacterTypes _type = CharacterManager.CharacterTypes.NONE;

        internal PlayerUnit(CharacterManager.CharacterTypes type)
        {
            _id = "TutorialUnit";
            _rank = 1;
            _level = 1;
            _experience = 0;
            _battleDeckPosition = -1;
            _type = type;
        }

        /// <summary>
        /// A null or non-container object leaves the field defaults (empty id, rank and level 1).
        /// Rank and level are clamped to at least 1 and experience to at least 0, so a server rank
        /// of 0 becomes 1 and experience of -5 becomes 0.
        /// </summary>
        internal PlayerUnit(JSONObject data)
        {
            if (!data) {
                return;
            }
            if (!data.isContainer) {
                return;
            }

            _id = data.GetString("_id", _id);
            _rank = Mathf.Max(1, data.GetInt("rank", 1));
            _level = Mathf.Max(1, data.GetInt("level", 1));
            _experience = Mathf.Max(0, data.GetInt("experience", 0));
            _battleDeckPosition = data.GetInt("battle_deck_position", -1);
            _type = data.GetEnum("unit_type", CharacterManager.CharacterTypes.NONE);
        }

        public string Id { get { return _id; } }
        public int Rank { get { return _rank; } }
        public int Level { get { return _level; } }
        public int Experience { get { return _experience; } }
        public int BattleDeckPosition { get { return _battleDeckPosition; } }
        public CharacterManager.CharacterTypes Type { get { return _type; } }

        /// <summary>
        /// Orders by rank descending, then level descending, then type ascending. Example: r2l1
        /// comes before r1l5, and two r1l1 units are ordered by enum value.
        /// </summary>
        public static int Sort(PlayerUnit a, PlayerUnit b)
        {
            if (a._rank != b._rank) {
                return b._rank.CompareTo(a._rank);
            }
            if (a._level != b._level) {
                return b._level.CompareTo(a._level);
            }
            return a._type.CompareTo(b._type);
        }
        public static implicit operator bool(PlayerUnit o) { return (o != null); }
    }
}
