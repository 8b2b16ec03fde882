/*
 * Caches the player's units in a static list and keeps it in step with the server. Loads and
 * battle deck updates send their response through OnPlayerUnitsLoaded, which replaces and re-sorts
 * the whole list. Upgrade and rank-up store the target id in currentUpgrade and show a loading
 * dialog. Their callbacks apply the result, notify onUnitUpdated with that id, clear it and hide
 * the dialog. The remaining methods scan the cached list for averages, lookups and sprite names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CharacterModule;

namespace PlayerUnitsModule
{
    public class PlayerUnitsManager
    {
        /// <summary>
        /// Sorted with PlayerUnit.Sort after each full rebuild; a rank-up replaces one entry in
        /// place without re-sorting.
        /// </summary>
        internal static List<PlayerUnit> _playerunits = new List<PlayerUnit>();
        /// <summary>
        /// False from the start of a load or deck update until LoadPlayerUnitsFromJSON finishes.
        /// </summary>
        internal static bool playerUnitsLoaded = false;
        /// <summary>
        /// Links an upgrade or rank-up request to its callback; it is set when the request starts
        /// and reset to empty after listeners are notified.
        /// </summary>
        internal static string currentUpgrade = string.Empty;
        /// <summary>
        /// Called with the unit id after every parsed upgrade or rank-up response, including ones
        /// that report a "msg" failure.
        /// </summary>
        public static Action<string> onUnitUpdated;

        internal static void LoadPlayerUnits()
        {
            playerUnitsLoaded = false;
            if (NetworkRequestManager.Instance) {
                PlayerUnitsModuleRequests.GetPlayerUnits(NetworkRequestManager.Instance, OnPlayerUnitsLoaded);
            }
        }

        /// <summary>
        /// The request sets _battleDeckPosition on both units before sending. The server's reply is
        /// then parsed as a full unit list, which replaces all cached units.
        /// </summary>
        internal static void UpdateBattleDeck(PlayerUnit addUnit, PlayerUnit removeUnit, int position)
        {
            playerUnitsLoaded = false;
            if (NetworkRequestManager.Instance) {
                PlayerUnitsModuleRequests.UpdatePlayerBattleDeck(NetworkRequestManager.Instance, addUnit, removeUnit, position, OnPlayerUnitsLoaded);
            }
        }

        internal static void UpgradeUnit(string upgradeUnit, List<string> removableUnits)
        {
            if (string.IsNullOrEmpty(upgradeUnit) || removableUnits == null) {
                return;
            }
            // TrimExcess only shrinks capacity; the Count check decides whether to go on.
            removableUnits.TrimExcess();
            if (removableUnits.Count == 0) {
                return;
            }

            currentUpgrade = upgradeUnit;
            if (NetworkRequestManager.Instance) {
                PlayerUnitsModuleRequests.UpgradePlayerUnit(NetworkRequestManager.Instance, upgradeUnit, removableUnits, OnPlayerUpgradeLoaded);
            }

            if (GUIManager.instance) {
                GUIManager.instance.ShowDialog(GUIManager.Dialog.UnitUpgradeLoadingDialog, true);
            }
        }

        internal static void RankUpUnit(string upgradeUnit)
        {
            if (string.IsNullOrEmpty(upgradeUnit)) {
                return;
            }

            currentUpgrade = upgradeUnit;
            if (NetworkRequestManager.Instance) {
                PlayerUnitsModuleRequests.RankUpPlayerUnit(NetworkRequestManager.Instance, upgradeUnit, OnPlayerRankUpLoaded);
            }

            if (GUIManager.instance) {
                GUIManager.instance.ShowDialog(GUIManager.Dialog.UnitUpgradeLoadingDialog, true);
            }
        }

        /// <summary>
        /// An empty response skips parsing and notifies no one, but the loading dialog is still
        /// hidden.
        /// </summary>
        internal static void OnPlayerRankUpLoaded(string data)
        {
            if (!string.IsNullOrEmpty(data)) {
                LoadUnitRankUpFromJSON(new JSONObject(data));
            }
            if (GUIManager.instance) {
                GUIManager.instance.HideDialog(GUIManager.Dialog.UnitUpgradeLoadingDialog);
            }
        }

        /// <summary>
        /// A response with a "msg" field counts as a failure: the list is left alone and listeners
        /// still get the pending id. On success the response is one unit. Its _id takes over
        /// currentUpgrade, and the cached unit with that id is replaced by a new PlayerUnit built
        /// from the response.
        /// </summary>
        protected static void LoadUnitRankUpFromJSON(JSONObject obj)
        {
            if (obj == null || obj.HasField("msg")) {
                if (onUnitUpdated != null) {
                    onUnitUpdated(currentUpgrade);
                }
                currentUpgrade = string.Empty;
                return;
            }

            currentUpgrade = obj.GetString("_id", currentUpgrade);
            for (int i = 0; i < _playerunits.Count; i++) {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Id == currentUpgrade) {
                    _playerunits[i] = new PlayerUnit(obj);
                    break;
                }
            }

            if (onUnitUpdated != null) {
                onUnitUpdated(currentUpgrade);
            }
            currentUpgrade = string.Empty;
        }

        internal static void OnPlayerUpgradeLoaded(string data)
        {
            if (!string.IsNullOrEmpty(data)) {
                LoadUnitUpgradeFromJSON(new JSONObject(data));
            }
            if (GUIManager.instance) {
                GUIManager.instance.HideDialog(GUIManager.Dialog.UnitUpgradeLoadingDialog);
            }
        }

        protected static void LoadUnitUpgradeFromJSON(JSONObject obj)
        {
            if (obj == null || obj.HasField("msg")) {
                if (onUnitUpdated != null) {
                    onUnitUpdated(currentUpgrade);
                }
                currentUpgrade = string.Empty;
                return;
            }

            // Gold keeps its current value when the response omits it.
            ProfileManager.m_PlayerGold = obj.GetInt("gold", ProfileManager.m_PlayerGold);

            // The reply's units array rebuilds and re-sorts the entire cache; without a container
            // field the old list stays.
            JSONObject units = obj.GetField("units");
            if (units != null && units.isContainer) {
                LoadPlayerUnitsFromJSON(units);
            }

            if (onUnitUpdated != null) {
                onUnitUpdated(currentUpgrade);
            }
            currentUpgrade = string.Empty;
        }

        internal static void OnPlayerUnitsLoaded(string data)
        {
            // Empty data returns early, so playerUnitsLoaded stays false.
            if (string.IsNullOrEmpty(data)) {
                return;
            }

            LoadPlayerUnitsFromJSON(new JSONObject(data));
        }

        internal static void LoadPlayerUnitsFromJSON(JSONObject obj)
        {
            // The list is cleared first, so a null or falsy object leaves an empty list that is
            // still marked loaded.
            _playerunits.Clear();
            if (obj) {
                for (int i = 0; i < obj.Count; i++) {
                    PlayerUnit unit = new PlayerUnit(obj[i]);
                    _playerunits.Add(unit);
                }
            }
            _playerunits.Sort(PlayerUnit.Sort);

            playerUnitsLoaded = true;
        }

        /// <summary>
        /// Linear scan that returns the first unit with this id, or null.
        /// </summary>
        internal static PlayerUnit GetPlayerUnit(string unitID)
        {
            for (int i = 0; i < _playerunits.Count; i++) {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Id == unitID) {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// Mean rank over non-null units, rounded to the nearest int, or 1 for an empty list.
        /// Example: ranks 1, 1 and 2 give 4/3 ≈ 1.33, returned as 1.
        /// </summary>
        internal static int GetAverageRank()
        {
            int rank = 0;
            int count = 0;
            for (int i = 0; i < _playerunits.Count; i++) {
                PlayerUnit unit = _playerunits[i];
                if (unit != null) {
                    rank += unit.Rank;
                    count++;
                }
            }
            if (count > 0) {
                return Mathf.RoundToInt(((float)rank / (float)count));
            }
            return 1;
        }

        /// <summary>
        /// Averages only units whose rank equals the argument, so the result is a per-rank level;
        /// it is 1 when none match. Example: rank 2 units at levels 3 and 6 give 4.5, which
        /// Mathf.RoundToInt rounds to the even integer, 4.
        /// </summary>
        internal static int GetAverageLevel(int rank)
        {
            int level = 0;
            int count = 0;
            for (int i = 0; i < _playerunits.Count; i++) {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Rank == rank) {
                    level += unit.Level;
                    count++;
                }
            }
            if (count > 0) {
                return Mathf.RoundToInt(((float)level / (float)count));
            }
            return 1;
        }
        
        /// <summary>
        /// After a full load the sort puts higher rank, then higher level, first, so this returns
        /// the highest-rank, highest-level unit of the type.
        /// </summary>
        internal static PlayerUnit GetPlayerUnit(CharacterManager.CharacterTypes type)
        {
            for (int i = 0; i < _playerunits.Count; i++) {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Type == type) {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan, but skips units whose deck position is -1, meaning they are not in the battle
        /// deck.
        /// </summary>
        internal static PlayerUnit GetPlayerUnitInBattle(CharacterManager.CharacterTypes type)
        {
            for (int i = 0; i < _playerunits.Count; i++) {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Type == type && unit._battleDeckPosition != -1) {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each unit type to a sprite name; NONE, LAST_ITEM and any other value give
        /// "UNKNOWN".
        /// </summary>
        public static string GetCardSprite(CharacterManager.CharacterTypes type)
        {
            switch (type)
            {
                case CharacterModule.CharacterManager.CharacterTypes.LIGHT_INFANTRY:
                    return "UnitIcon_Rifle";
                case CharacterModule.CharacterManager.CharacterTypes.HEAVY_INFANTRY:
                    return "UnitIcon_MachineGunner";
                case CharacterModule.CharacterManager.CharacterTypes.MORTAR:
                    return "UnitIcon_Mortar";
                case CharacterModule.CharacterManager.CharacterTypes.BAZOOKA:
                    return "UnitIcon_Bazooka";
                case CharacterModule.CharacterManager.CharacterTypes.M4_SHERMAN:
                    return "UnitIcon_M4Sherman";
                case CharacterModule.CharacterManager.CharacterTypes.PARATROOPER:
                    return "UnitIcon_Paratrooper";
                case CharacterModule.CharacterManager.CharacterTypes.RANGER:
                    return "UnitIcon_Ranger";
                case CharacterModule.CharacterManager.CharacterTypes.SNIPER:
                    return "UnitIcon_Sniper";
                case CharacterModule.CharacterManager.CharacterTypes.HEAVY_MG:
                    return "UnitIcon_HeavyMG";
            }
            return "UNKNOWN";
        }

        public static string GetUnitInsigniaSprite(CharacterManager.CharacterTypes type)
        {
            switch (type) {
                case CharacterModule.CharacterManager.CharacterTypes.LIGHT_INFANTRY:
                    return "TypeIcon_Rifle";
                case CharacterModule.CharacterManager.CharacterTypes.HEAVY_INFANTRY:
                    return "TypeIcon_MachineGunner";
                case CharacterModule.CharacterManager.CharacterTypes.MORTAR:
                    return "TypeIcon_Mortar";
                case CharacterModule.CharacterManager.CharacterTypes.BAZOOKA:
                    return "TypeIcon_Bazooka";
                case CharacterModule.CharacterManager.CharacterTypes.M4_SHERMAN:
                    return "TypeIcon_M4Sherman";
                case CharacterModule.CharacterManager.CharacterTypes.PARATROOPER:
                    return "TypeIcon_Paratrooper";
                case CharacterModule.CharacterManager.CharacterTypes.RANGER:
                    return "TypeIcon_Ranger";
                case CharacterModule.CharacterManager.CharacterTypes.SNIPER:
                    return "TypeIcon_Sniper";
                case CharacterModule.CharacterManager.CharacterTypes.HEAVY_MG:
                    return "TypeIcon_HeavyMG";
            }
            return "UNKNOWN";
        }

        /// <summary>
        /// Looks up stats through CharacterManager.GetCharacterStats, so an inexact rank or level
        /// falls back to the last lower record. The placeholder text is returned when nothing
        /// matches, such as before stats have loaded.
        /// </summary>
        public static string GetUnitDescription(CharacterManager.CharacterTypes type, int rank, int level)
        {
            CharacterStat stat = CharacterModule.CharacterManager.GetCharacterStats(type, rank, level);
            if (!stat) {
                return "(no description)";
            }

            return stat.Description;
        }
    }
}
