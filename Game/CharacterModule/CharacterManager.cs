/*
 * Keeps a static list of unit stat records fetched from the server and picks the record that fits
 * a unit type, rank and level. LoadUnitStats clears the loaded flag and starts the request.
 * OnUnitStatsLoaded receives the body, sets the flag and appends one CharacterStat per array
 * entry; each of these builds its own chain of level records. GetCharacterStats then searches the
 * top-level records and their level records together.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CharacterModule
{
    public class CharacterManager
    {
        public enum CharacterTypes
        {
            NONE = 0,
            LIGHT_INFANTRY = 1,
            HEAVY_INFANTRY = 2,
            MORTAR = 3,
            BAZOOKA = 4,
            M4_SHERMAN = 5,
            PARATROOPER = 6,
            RANGER = 7,
            SNIPER = 8,
            HEAVY_MG = 9,
            LAST_ITEM
        }

        /// <summary>
        /// Filled only by OnUnitStatsLoaded, which appends to the list without clearing it.
        /// </summary>
        internal static List<CharacterStat> _characterStats = new List<CharacterStat>();
        internal static bool characterStatsLoaded = false;

        internal static void LoadUnitStats()
        {
            characterStatsLoaded = false;
            if (NetworkRequestManager.Instance) {
                CharacterModuleRequests.GetCharacterStats(NetworkRequestManager.Instance, OnUnitStatsLoaded);
            }
        }

        internal static void OnUnitStatsLoaded(string data)
        {
            // Set before the empty check, so a failed or empty response still counts as loaded and
            // leaves the list unchanged.
            characterStatsLoaded = true;
            if (string.IsNullOrEmpty(data)) {
                return;
            }

            JSONObject json = new JSONObject(data);
            if (json) {
                for (int i = 0, iMax = json.Count; i < iMax; i++) {
                    CharacterStat stat = new CharacterStat(json[i], null);
                    _characterStats.Add(stat);
                }
            }
        }

        /// <summary>
        /// Returns the record whose Rank and Level both equal the request. Otherwise it returns the
        /// last record, in list order, whose rank and level are both at or below the request, or
        /// null if there is none. Records without a positive rank and level are never returned, but
        /// their level records are still searched. Example: asking for rank 2 level 3 with
        /// candidates r1l1, r1l2 and r2l1 and no exact match yields r2l1, because it was added
        /// last, not because it is highest.
        /// </summary>
        internal static CharacterStat GetCharacterStats(CharacterTypes type, int rank=1, int level=1)
        {
            if (_characterStats == null) {
                return null;
            }

            List<CharacterStat> stats = new List<CharacterStat>();
            for (int i = 0, iMax = _characterStats.Count; i < iMax; i++) {
                CharacterStat stat = _characterStats[i];
                if (!stat) {
                    continue;
                }

                if (stat.CharacterType != type) {
                    continue;
                }

                if (stat.Rank > 0 && stat.Level > 0) {
                    if (stat.Rank == rank && stat.Level == level) {
                        return stat;
                    } else if (stat.Rank <= rank && stat.Level <= level) {
                        stats.Add(stat);
                    }
                }

                for (int j = 0, jMax=(stat.level_stats == null ? 0 : stat.level_stats.Length); j < jMax; j++) {
                    CharacterStat levelStat = stat.level_stats[j];
                    if (!levelStat) {
                        continue;
                    }

                    if (levelStat.Rank > 0 && levelStat.Level > 0) {
                        if (levelStat.Rank == rank && levelStat.Level == level) {
                            return levelStat;
                        } else if (levelStat.Rank <= rank && levelStat.Level <= level) {
                            stats.Add(levelStat);
                        }
                    }
                }
            }

            if (stats.Count == 0) {
                return null;
            }

            return stats[(stats.Count-1)];
        }
    }
}
