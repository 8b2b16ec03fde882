/*
 * Runs the unit upgrade screen. Init loads the chosen unit and its stats. OnUnitSelected adds or
 * removes units picked for merging, and their FuseXP and FuseCost accumulate into running totals.
 * CalculateMergeStat projects the resulting level or rank, and RefreshChangingInfo draws that
 * projection into labels, bars, stars and the button. A level 10 unit with enough XP and no
 * selection switches the panel into rank-up mode instead. UpgradeClicked sends the request,
 * deducts the shown cost from local gold and hands the old and projected units to the upgrade
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using CharacterModule;
using WeaponModule;
using PlayerUnitsModule;

public class UnitUpgradePanel : UnitScroller
{
    protected CharacterStat stat;
    /// <summary>
    /// Projected stats after the pending merge or rank-up; CalculateMergeStat falls back to stat
    /// when a lookup fails.
    /// </summary>
    protected CharacterStat mergeStat;
    protected CharacterStat previousMergeStat;
    /// <summary>
    /// Scratch slot shared by Init and CalculateMergeStat; it holds whichever lower level or rank
    /// lookup ran last.
    /// </summary>
    protected CharacterStat previousStat;
    protected WeaponStat weaponStat;
    protected WeaponStat weaponMergeStat;

    /// <summary>
    /// RequiredXP of the level below the projected level. The XP label and bar treat RequiredXP as
    /// a cumulative threshold, so subtracting this value gives progress within the level.
    /// </summary>
    protected int previousRequiredMergeXP = 0;
    protected int previousRequiredXP = 0;

    protected PlayerUnit playerUnit;
    protected PlayerUnit oldPlayer;
    /// <summary>
    /// Starts at the unit's own Experience in Init and grows by each selected unit's FuseXP, so it
    /// is the projected total rather than only the added amount.
    /// </summary>
    protected int mergeXPTotal = 0;
    /// <summary>
    /// Sum of FuseCost for the selected units, or the rank cost once a rank-up is pending.
    /// </summary>
    protected int mergeCostTotal = 0;

    protected int mergeLevel = 1;
    protected int mergeRank = 0;
    /// <summary>
    /// RequiredXP of the previous rank at level 10, set by Init only for units above level 1.
    /// </summary>
    protected int previousRankTotalXP;

    [Header("Info data")]
    public UILabel unitName;
    public UILabel descriptionLabel;
    public UILabel levelLabel;
    public UISprite imageSprite;
    public UnitStars unitStars;
    public UISprite unitTypeSprite;
    public UILabel xpLabel;
    public UISprite newXpBarSprite;
    public UISprite xpBarSprite;
    public UILabel costLabel;
    public UILabel health;
    public UILabel movementSpeed;
    public UILabel attackRange;
    public UILabel damage;

    [Header("Containers")]
    public GameObject unitContainer;
    public GameObject statsContainer;
    public GameObject upgradeStatsContainer;

    [Header("Upgrade button")]    
    public GameObject upgradeButtonContainer;
    public UILabel upgradeButtonLabel;

    [Header("Upgrade rank stats")]
    public UILabel upgradeHealth;
    public UILabel upgradeMovementSpeed;
    public UILabel upgradeAttackRange;
    public UILabel upgradeDamage;

    protected string _unitName = "UNKNOWN";
    /// <summary>
    /// Static so UnitSelectItem can read them without a reference to this panel. Each
    /// CalculateMergeStat run resets them when stat is set, so they reflect the latest calculation.
    /// </summary>
    protected static bool _rankLvlUP = false;
    protected static bool _maxLevel = false;

    /// <summary>
    /// The panel that BackClicked returns to. Only UnitInfo also re-initialises the info panel and
    /// starts the upgrade animation.
    /// </summary>
    internal static GUIManager.Panel previousPanel = GUIManager.Panel.UnitInfo;

    /// <summary>
    /// Read-only views for other classes; only CalculateMergeStat writes the backing fields.
    /// </summary>
    internal static bool rankLvlUP { get { return _rankLvlUP;  } }
    internal static bool maxLevel { get { return _maxLevel; } }

    /// <summary>
    /// Maps a unit id to (FuseXP, FuseCost) captured at selection time, so deselecting subtracts
    /// exactly what was added.
    /// </summary>
    protected Dictionary<string, Tuple<int, int>> selectedUnits = new Dictionary<string, Tuple<int, int>>();

    public Vector2 insigniaIconSize = new Vector2(100, 100);

    protected override void OnEnable()
    {
        PlayerUnitsManager.onUnitUpdated += OnUnitUpgraded;
        UnitSelectItem.onUnitSelected += OnUnitSelected;
        base.OnEnable();
        // RefreshAll runs on every enable, so the view matches the stored state when the panel
        // reopens.
        RefreshAll();
    }

    protected override void OnDisable()
    {
        PlayerUnitsManager.onUnitUpdated -= OnUnitUpgraded;
        UnitSelectItem.onUnitSelected -= OnUnitSelected;
        base.OnDisable();
        
        if (selectedUnits != null)
        {
            // Selections do not survive closing the panel; the matching XP and cost totals are
            // reset in Init.
            selectedUnits.Clear();
        }
    }

    protected void OnUnitUpgraded(string unitID)
    {
		// this == null uses Unity's overloaded equality. It catches a destroyed component whose
		// static event handler is still attached.
		if (this == null || playerUnit == null)
			return;
		
        if(unitID == playerUnit.Id)
        {
            // The shown unit is reloaded only when it is the one that changed, but the scroll list
            // below is rebuilt for any unit update.
            Init(unitID);
        }

        // The upgraded unit itself and the battle-deck units are kept out of the merge list.
        var itemsToRemove = new List<string>();
        itemsToRemove.Add(playerUnit.Id);
        itemsToRemove.AddRange(PlayerUnitsManager._playerunits.Where(u => u != null && u.BattleDeckPosition > -1).Select(u => u.Id));
        InitScroll(itemsToRemove);
    }

    internal void Init(string unitID)
    {
		if (this == null)
			return;
		
        playerUnit = PlayerUnitsManager.GetPlayerUnit(unitID);

        var itemsToRemove = new List<string>();
        itemsToRemove.Add(unitID);

        // Units on the battle deck (BattleDeckPosition above -1) join the unit itself on the
        // excluded list, so they cannot be picked for merging.
        for(int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
		{
            if(PlayerUnitsManager._playerunits[i] != null && PlayerUnitsManager._playerunits[i].BattleDeckPosition > -1)
			{				
                itemsToRemove.Add(PlayerUnitsManager._playerunits[i].Id);
			}
		}

        InitScroll(itemsToRemove);

        // Each failed lookup (unit, character stats or weapon stats) leaves through BackClicked
        // instead of showing partial data.
        if (playerUnit == null)
        {
            BackClicked();
            return;
        }

        mergeXPTotal = playerUnit.Experience;
        mergeCostTotal = 0;

        if (playerUnit.Level > 1)
        {
            // Rank minus one at level 10 is the last level of the previous rank.
            previousStat = CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank - 1, 10);
            if (previousStat != null)
            {
                previousRankTotalXP = previousStat.RequiredXP;
            }
        }

        stat = CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank, playerUnit.Level);
        if (stat == null)
        {
            BackClicked();
            return;
        }

        _unitName = stat.Name;
        weaponStat = WeaponManager.instance.GetWeaponStats(stat.Weapon, playerUnit.Rank, playerUnit.Level);

        if (weaponStat == null)
        {
            BackClicked();
            return;
        }

        // While the panel is inactive the refresh is skipped, because OnEnable refreshes on
        // activation.
        if (this.gameObject != null && this.gameObject.activeSelf)
        {
            RefreshAll();
        }
    }

    protected void OnUnitSelected(bool selected, string ID)
    {
		if (this == null)
			return;

        if (selected)
        {
            // A repeated select is ignored so the totals are not added twice.
            if (selectedUnits.ContainsKey(ID))
            {
                return;
            }
            else
            {
                PlayerUnit unit = PlayerUnitsManager.GetPlayerUnit(ID);
                if (unit == null)
                {
                    return;
                }

                CharacterStat stat = CharacterManager.GetCharacterStats(unit.Type, unit.Rank, unit.Level);
                if (stat == null)
                {
                    return;
                }

                // Values come from the selected unit's current rank and level. Example: on a unit
                // with 200 XP, picking units worth 40 XP/100 cost and 60 XP/150 cost gives
                // mergeXPTotal 300 and mergeCostTotal 250.
                selectedUnits.Add(unit.Id, new Tuple<int, int>(stat.FuseXP, stat.FuseCost));
                mergeXPTotal += stat.FuseXP;
                mergeCostTotal += stat.FuseCost;
            }
        }
        else
        {
            Tuple<int, int> remove = new Tuple<int, int>(0, 0);
            if(selectedUnits.TryGetValue(ID, out remove))
            {
                if (remove != null)
                {
                    // Clamped at zero so neither total can turn negative.
                    mergeXPTotal = Mathf.Max(0, mergeXPTotal - remove.First);
                    mergeCostTotal = Mathf.Max(0, mergeCostTotal - remove.Second);
                }

                selectedUnits.Remove(ID);
            }
            else
            {
                // The id was not selected, so nothing changed and the recalculation is skipped.
                return;
            }
        }

        // Only the changing info is redrawn; the portrait, name and description stay as they are.
        CalculateMergeStat();
        RefreshChangingInfo();
    }

    public void BackClicked()
    {
        if (previousPanel == GUIManager.Panel.UnitInfo)
        {
            // The info panel is re-initialised with the current unit before the switch, so it
            // shows fresh data.
            UnitInfoPanel infoPanel = GUIManager.instance.unitInfoPanel.GetComponent<UnitInfoPanel>();
            if (infoPanel != null && playerUnit != null)
            {
                infoPanel.Init(playerUnit.Id);
            }
        }

        GUIManager.instance.ChangeTo(previousPanel);
    }

    protected void RefreshAll()
    {
        CalculateMergeStat();
        RefreshChangingInfo();
        RefreshPortraitMainInfo();
    }

    protected void RefreshPortraitMainInfo()
    {
        if (playerUnit == null)
        {
            return;
        }

        if (imageSprite)
        {
            imageSprite.spriteName = PlayerUnitsManager.GetCardSprite(playerUnit.Type);
        }

        if (unitTypeSprite)
        {
            unitTypeSprite.SetSpriteKeepProportins(PlayerUnitsManager.GetUnitInsigniaSprite(playerUnit.Type), (int)insigniaIconSize.x, (int)insigniaIconSize.y);
        }

        if (unitName != null)
        {
            unitName.text = _unitName.ToUpper();
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = PlayerUnitsManager.GetUnitDescription(playerUnit.Type, playerUnit.Rank, playerUnit.Level);
        }
    }

    private void CalculateMergeStat()
    {
        // While stat is null, nothing is recalculated and the previous projection and flags stay
        // in place.
        if (stat != null)
        {
            _rankLvlUP = false;
            _maxLevel = false;
            
            mergeStat = stat;
            mergeLevel = playerUnit.Level;
            mergeRank = playerUnit.Rank;

            int previousRankXP = 0;
            // Threshold of the previous rank at the same level, used only by the rank-up check
            // below.
            if (playerUnit.Rank > 1)
            {
                 previousStat = CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank - 1, playerUnit.Level);
                if (previousStat != null)
                {
                    previousRankXP = previousStat.RequiredXP;
                }
            }

            previousRequiredXP = 0;
            if (playerUnit.Level > 1)
            {
                previousStat = CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank, playerUnit.Level - 1);
                if (previousStat != null)
                {
                    previousRequiredXP = previousStat.RequiredXP;
                }
            }

            // Here mergeLevel still equals the unit's level, so this matches previousRequiredXP;
            // the loop below updates it as levels advance.
            previousRequiredMergeXP = 0;
            if (mergeLevel > 1)
            {
                previousStat = CharacterManager.GetCharacterStats(playerUnit.Type, mergeRank, mergeLevel - 1);
                if (previousStat != null)
                {
                    previousRequiredMergeXP = previousStat.RequiredXP;
                }
            }

            // Rank-up is offered only with no units selected, below rank 6 and at level 10, once
            // Experience reaches stat.RequiredXP minus previousRankXP. Example: thresholds of 5000
            // and 3000 mean 2000 XP is enough.
            if(selectedUnits != null && selectedUnits.Count == 0 && playerUnit.Rank < 6 && playerUnit.Experience >= stat.RequiredXP - previousRankXP && playerUnit.Level == 10)
            {
                _rankLvlUP = true;
                _maxLevel = true;
            }

            if (_rankLvlUP)
            {
                mergeRank++;
                mergeLevel = 1;
                // Rank-up takes precedence, so the max-level flag set just above is cleared again.
                _maxLevel = false;

                if(mergeRank > 6)
                {
                    mergeRank = 6;
                    mergeLevel = 10;
                }

                // The rank cost replaces any merge cost summed from selections.
                mergeCostTotal = ConfigData.GetGameConfig().GetRankCost(mergeRank);

                // Both lookups use the new rank at level 1, so the stat panels can show the gain
                // from ranking up.
                mergeStat = CharacterManager.GetCharacterStats(stat.CharacterType, mergeRank, mergeLevel);            
                weaponMergeStat = WeaponManager.instance.GetWeaponStats(stat.Weapon, mergeRank, mergeLevel);
            }
            else
            {
                // Advances one level per pass while the projected total reaches the current
                // level's RequiredXP. Example: a total of 450 at level 3 (threshold 300) moves to
                // level 4 (threshold 500) and stops there.
                while (mergeStat != null && mergeXPTotal >= mergeStat.RequiredXP)
                {
                    mergeLevel++;

                    // Past level 10 the projection is capped and flagged as max level, so merging
                    // never crosses into the next rank.
                    if(mergeLevel <= 10)
                    {
                        // A null lookup ends the loop through the while condition, and the check
                        // below then restores stat.
                        mergeStat = CharacterManager.GetCharacterStats(stat.CharacterType, mergeRank, mergeLevel);
                        if (mergeLevel > 1)
                        {
                            previousStat = CharacterManager.GetCharacterStats(stat.CharacterType, mergeRank, mergeLevel - 1);
                            if (previousStat != null)
                            {
                                previousRequiredMergeXP = previousStat.RequiredXP;
                            }
                        }
                        _maxLevel = false;
                    }
                    else
                    {
                        mergeLevel = 10;
                        _maxLevel = true;
                        break;
                    }
                }
            }
            

            if (mergeStat == null)
            {
                mergeStat = stat;
            }
        }
    }

    private int GetLevelXP(int xp)
    {
        // Subtracts the previous level's threshold and the current rank's span from xp.
        return xp - previousRequiredXP - (stat.RequiredXP - previousRankTotalXP);
    }

    private int GetStatLevelXP(int xp)
    {
        // Removes the previous rank total and the previous level threshold. Example: 2600 - 1000 -
        // 1200 = 400.
        return xp - previousRankTotalXP - previousRequiredXP;
    }
    /// <summary>
    /// Green marks projected values that differ from the unit's current state; orange marks
    /// unchanged ones.
    /// </summary>
    private void RefreshChangingInfo()
    {
        if (stat != null)
        {
            if (levelLabel && playerUnit != null)
            {
                levelLabel.text = "Level " + mergeLevel;
                if (mergeLevel != playerUnit.Level || rankLvlUP)
                {
                    levelLabel.color = new Color(0, 1, 0);
                }
                else
                {
                    levelLabel.color = new Color(1, 0.6f, 0);
                }
            }

            if(rankLvlUP && unitStars != null)
            {
                // In rank-up mode the new top star, at position mergeRank, is tinted green;
                // otherwise the default greenIndex applies.
                unitStars.SetStars(mergeRank, mergeRank);
            }
            else
            {
                unitStars.SetStars(mergeRank);
            }
            
            if (xpLabel != null)
            {
                // Max level wins over rank-up, which shows no XP text. Level 1 shows the raw total
                // because there is no lower threshold.
                if(_maxLevel)
                {
                    xpLabel.text = "MAX LEVEL";
                }
                else if(_rankLvlUP)
                {
                    xpLabel.text = string.Empty;
                }
                else if (mergeLevel == 1)
                {
                    xpLabel.text = (rankLvlUP ? 0 : mergeXPTotal).ToString() + " / " + mergeStat.RequiredXP.ToString() + " XP";
                }
                else
                {
                    // Shows progress within the projected level. Example: a total of 450 with
                    // thresholds of 300 and 500 shows "150 / 200 XP".
                    xpLabel.text = (rankLvlUP ? 0 : mergeXPTotal - previousRequiredMergeXP).ToString() + " / " + (mergeStat.RequiredXP - previousRequiredMergeXP).ToString() + " XP";
                }

                if (mergeXPTotal > playerUnit.Experience || rankLvlUP)
                {
                    xpLabel.color = new Color(0, 1, 0);
                }
                else
                {
                    xpLabel.color = new Color(1, 0.6f, 0);
                }
            }

            if (xpBarSprite != null)
            {
                // The current-XP bar empties once the projection leaves the unit's level or rank,
                // so only the new bar shows progress.
                if (mergeLevel != playerUnit.Level || mergeRank != playerUnit.Rank)
                {
                    xpBarSprite.fillAmount = 0;
                }
                else if (mergeLevel == 1)
                {
                    xpBarSprite.fillAmount = (float)playerUnit.Experience / (float)stat.RequiredXP;
                }
                else
                {
                    xpBarSprite.fillAmount = (float)(playerUnit.Experience - previousRequiredXP) / (float)(stat.RequiredXP - previousRequiredXP);
                }
            }

            if (newXpBarSprite != null)
            {
                if (mergeLevel == 1)
                {
                    // Math.Min caps the projected bar at full when the total passes the threshold.
                    newXpBarSprite.fillAmount = (float)Math.Min((rankLvlUP ? 0 : mergeXPTotal), mergeStat.RequiredXP) / (float)mergeStat.RequiredXP;
                }
                else
                {
                    newXpBarSprite.fillAmount = (float)Math.Min((rankLvlUP ? 0 : mergeXPTotal - previousRequiredMergeXP), mergeStat.RequiredXP - previousRequiredMergeXP) / (float)(mergeStat.RequiredXP - previousRequiredMergeXP);
                }
            }

            if (costLabel != null)
            {
                // Formatted with the Finnish culture, which groups thousands with a space-like
                // separator, so 12500 reads as "12 500".
                costLabel.text = mergeCostTotal.ToString("n0", CultureInfo.CreateSpecificCulture("fi-FI"));
            }

            if(upgradeButtonContainer != null)
            {
                // Enabled only when there is something to pay for (a selection or a pending
                // rank-up) and gold covers mergeCostTotal.
                bool enabled = (selectedUnits.Count > 0 && ProfileManager.m_PlayerGold >= mergeCostTotal) || (_rankLvlUP && ProfileManager.m_PlayerGold >= mergeCostTotal);
                upgradeButtonContainer.GetComponent<UIButton>().isEnabled = enabled;
            }

            if(upgradeButtonLabel != null)
            {
                if (_rankLvlUP)
                {
                    upgradeButtonLabel.text = "RANK UP";
                }
                else
                {
                    upgradeButtonLabel.text = "UPGRADE";
                }
            }

            if (unitContainer)
            {
                // Rank-up mode swaps the unit container for the current and upgrade stat
                // containers.
                NGUITools.SetActive(unitContainer, !_rankLvlUP);
            }
            
            if (statsContainer)
            {
                NGUITools.SetActive(statsContainer, _rankLvlUP);
                if(_rankLvlUP)
                {
                    if (stat != null)
                    {                        
                        if (health != null)
                        {
                            health.text = Mathf.FloorToInt(stat.MaxHealth).ToString();
                        }
                        if (movementSpeed != null)
                        {
                            movementSpeed.text = stat.MovementSpeed.ToString();
                        }
                    }

                    if (weaponStat != null)
                    {
                        if (attackRange != null)
                        {
                            attackRange.text = weaponStat.range.ToString();
                        }
                        if (damage != null)
                        {
                            // Shown damage is damage per shot times burst_amount, floored.
                            damage.text = Mathf.FloorToInt(weaponStat.damage * weaponStat.burst_amount).ToString();
                        }
                    }
                }
            }

            if(upgradeStatsContainer)
            {
                NGUITools.SetActive(upgradeStatsContainer, _rankLvlUP);
                if (_rankLvlUP)
                {
                    if (mergeStat != null)
                    {                     
                        if (upgradeHealth != null)
                        {
                            int upgradeAmount = Mathf.FloorToInt(mergeStat.MaxHealth - stat.MaxHealth);
                            // A positive delta gets a leading plus, and a floored delta of zero
                            // shows blank. Example: 412.7 - 380.2 floors to 32 and shows "+32".
                            upgradeHealth.text = upgradeAmount == 0 ? string.Empty : (upgradeAmount > 0 ? "+" : string.Empty) + upgradeAmount.ToString();
                        }
                        if (upgradeMovementSpeed != null)
                        {
                            int upgradeAmount = Mathf.FloorToInt(mergeStat.MovementSpeed - stat.MovementSpeed);
                            upgradeMovementSpeed.text = upgradeAmount == 0 ? string.Empty : (upgradeAmount > 0 ? "+" : string.Empty) + upgradeAmount.ToString();
                        }
                    }

                    if(weaponMergeStat != null)
                    {
                        if (upgradeAttackRange != null)
                        {
                            int upgradeAmount = Mathf.FloorToInt(weaponMergeStat.range - weaponStat.range);
                            upgradeAttackRange.text = upgradeAmount == 0 ? string.Empty : (upgradeAmount > 0 ? "+" : string.Empty) + upgradeAmount.ToString();
                        }
                        if (upgradeDamage != null)
                        {
                            // The damage delta compares whole bursts, matching the base damage
                            // label.
                            int upgradeAmount = Mathf.FloorToInt(weaponMergeStat.damage * weaponMergeStat.burst_amount - weaponStat.damage * weaponStat.burst_amount);
                            upgradeDamage.text = upgradeAmount == 0 ? string.Empty : (upgradeAmount > 0 ? "+" : string.Empty) + upgradeAmount.ToString();
                        }
                    }
                }
            }
        }
    }

    public void UpgradeClicked()
    {
        if (playerUnit == null)
        {
            return;
        }
        
        // Set temporary gold for animation purpose
        ProfileManager.m_PlayerGold -= Mathf.Max(0, mergeCostTotal);

        // Keeps the pre-upgrade unit as the starting state for the upgrade animation.
        oldPlayer = playerUnit;
        UnitInfoUpgrade.waitingForUpgradeData = true;

        // A merge sends the ids of every selected unit. Since rank-up mode requires an empty
        // selection, the two branches never compete.
        if (!rankLvlUP && selectedUnits != null && selectedUnits.Count > 0)
        {
            PlayerUnitsManager.UpgradeUnit(playerUnit.Id, selectedUnits.Keys.ToList());
        }
        else if(rankLvlUP)
        {
            PlayerUnitsManager.RankUpUnit(playerUnit.Id);
        }

        // UI call
        if (previousPanel == GUIManager.Panel.UnitInfo)
        {
            // Builds a local unit from the projected level, rank and XP, so the upgrade panel can
            // animate from oldPlayer to these values.
            JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
            data.AddField("_id", playerUnit.Id);
            data.AddField("unit_type", playerUnit.Type.ToString());
            // XP is 0 after a rank-up, except in the capped rank 6, level 10 case, which stores
            // the final threshold. A merge stores the projected total.
            data.AddField("experience", (rankLvlUP && mergeLevel == 10 && mergeRank == 6 && mergeStat != null && mergeXPTotal >= mergeStat.RequiredXP) ? mergeStat.RequiredXP : (rankLvlUP ? 0 : mergeXPTotal));
            data.AddField("level", mergeLevel);
            data.AddField("rank", mergeRank);

            PlayerUnit upgradeUnit = new PlayerUnit(data);

            UnitInfoUpgrade panel = GUIManager.instance.unitInfoUpgradePanel.GetComponent<UnitInfoUpgrade>();
            if (panel != null && upgradeUnit != null)
            {
                panel.StartUpgrading(oldPlayer, upgradeUnit);
            }
        }

        // The switch happens for every previous panel, even when no animation was started above.
        GUIManager.instance.ChangeTo(GUIManager.Panel.UnitInfoUpgrade);
    }
}
