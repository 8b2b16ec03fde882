/*
 * Shows one unit's details panel: card art, rank stars, description, health, speed, weapon range
 * and damage, XP progress, and an upgrade or rank-up button. Init looks up a player unit by id and
 * hands its type, level and rank to InitStats, which loads character and weapon stats. A failed
 * lookup at any step closes the panel through CloseForcefully. Refresh writes the loaded values to
 * the widgets; it runs on enable, or after InitStats when the panel is active, while disabling
 * clears the data. The static previousPanel decides where BackClicked returns.
 */
using UnityEngine;
using PlayerUnitsModule;
using CharacterModule;
using WeaponModule;

public class UnitInfoPanel : MonoBehaviour
{
    private CharacterStat _currentStat;
    private WeaponStat _weaponStat;

    private PlayerUnit _playerUnit; 
    private string _unitName = "UNKNOWN";


    /// <summary>
    /// Type, level, rank and experience last loaded. Refresh reads only these and the stat objects.
    /// </summary>
    private CharacterManager.CharacterTypes _unitType;
    private int _unitLevel = 0;
    private int _unitRank = 0;
    private int _unitExperience = 0;

    private PlayerUnit _upgradeUnit = null;
    /// <summary>
    /// Reset to false whenever the panel clears its data.
    /// </summary>
    internal static bool delayedUpgrade = false;

    /// <summary>
    /// Panel that BackClicked returns to; callers set it before switching here.
    /// </summary>
    internal static GUIManager.Panel previousPanel = GUIManager.Panel.SquadSelection;

    [Header("Info data")]
    public UILabel unitName;
    public UILabel statsHeaderLabel;
    public UILabel descriptionLabel;
    public UILabel levelLabel;
    public UISprite imageSprite;
    public UnitStars unitStars;
    public UISprite unitTypeSprite;
    public Vector2 insigniaIconSize = new Vector2(100,100);
    public UILabel health;
    public UILabel movementSpeed;
    public UILabel attackRange;
    public UILabel damage;

    [Header("UpgradeStats")]
    public UILabel upgradeButtonLabel;
    public GameObject upgradeButtonContainer;
    public GameObject upgradeContainer;
    public UILabel levelUPLabel;
    public UILabel upgradeHealth;
    public UILabel upgradeMovementSpeed;
    public UILabel upgradeAttackRange;
    public UILabel upgradeDamage;

    [Header("Misc")]
    public UILabel xpLabel;
    public UISprite xpBarSprite;

    /// <summary>
    /// When set, UpgradeClick does nothing.
    /// </summary>
    public bool collectCardView;

    private enum HeaderState
    {
        STATS,
        LEVELUP,
        RANKUP
    };
    private void OnEnable()
    {
        // Fills the widgets from the last loaded stats each time the panel is shown.
        Refresh();
    }

    private void OnDisable()
    {
        // Leaving the panel drops the loaded unit and resets the header and upgrade views, so the
        // next Init starts from an empty state.
        ClearData();
        ShowStats(false);
    }

    private void ClearData()
    {
        _playerUnit = null;
        _currentStat = null;


        _unitType = CharacterManager.CharacterTypes.NONE;
        _unitLevel = 0;
        _unitRank = 0;
        delayedUpgrade = false;

        ShowHeader(HeaderState.STATS);
    }

    internal void Init(string unitID)
    {
        // A destroyed panel compares equal to null under Unity's equality, so calls on one are
        // ignored.
        if (this == null)
        {
            return;
        }

        this._playerUnit = PlayerUnitsManager.GetPlayerUnit(unitID);
        if (this._playerUnit == null)
        {
            // An unknown id closes the panel instead of showing the previous unit.
            this.CloseForcefully();
            return;
        }

        this.InitStats(this._playerUnit.Type, this._playerUnit.Level, this._playerUnit.Rank);
    }

    internal void InitStats(CharacterManager.CharacterTypes type, int level, int rank)
    {
        if (this == null)
        {
            return;
        }

        this._unitType = type;
        this._unitLevel = level;
        this._unitRank = rank;

        // Experience comes from the player unit when there is one; stats loaded without one show 0
        // XP.
        if(_playerUnit != null)
        {
            _unitExperience = _playerUnit.Experience;
        }
        else
        {
            _unitExperience = 0;
        }

        // Character stats and then weapon stats are fetched for the rank and level. If either is
        // missing, the panel closes.
        this._currentStat = CharacterManager.GetCharacterStats(this._unitType, this._unitRank, this._unitLevel);
        if (this._currentStat == null)
        {
            this.CloseForcefully();
            return;
        }

        this._unitName = this._currentStat.Name;
        this._weaponStat = WeaponManager.instance.GetWeaponStats(this._currentStat.Weapon, this._unitRank, this._unitLevel);
        if (this._weaponStat == null)
        {
            this.CloseForcefully();
            return;
        }
        
        ShowStats(false);
        // An inactive panel skips Refresh here, because OnEnable refreshes it when shown.
        if(this.gameObject != null && this.gameObject.activeSelf)
        {
            this.Refresh();
        }
    }

    private void ShowStats(bool visible)
    {
        if (upgradeContainer != null)
        {
            NGUITools.SetActive(upgradeContainer, visible);
        }
        // Hiding the upgrade stats also brings back the stats header.
        if(!visible && statsHeaderLabel != null)
        {
            NGUITools.SetActive(statsHeaderLabel, true);
        }
    }

    private void ShowHeader(HeaderState headerState)
    {
        if(statsHeaderLabel != null)
        {
            // STATS shows the stats header. LEVELUP and RANKUP show the level-up label with
            // matching text instead.
            NGUITools.SetActive(statsHeaderLabel, headerState == HeaderState.STATS);
        }
        if (levelUPLabel != null)
        {
            NGUITools.SetActive(levelUPLabel, headerState != HeaderState.STATS);
            if (headerState == HeaderState.LEVELUP)
            {
                levelUPLabel.text = "LEVEL UP";
            }
            else
            {
                levelUPLabel.text = "RANK UP"; 
            }
        }
    }

    void ShowRankUP(bool show)
    {
        if (levelUPLabel != null)
        {
            NGUITools.SetActive(levelUPLabel, show);
        }
        if (statsHeaderLabel != null)
        {
            NGUITools.SetActive(statsHeaderLabel, !show);
        }
    }

    private void CloseForcefully()
    {
        // Inside the unit info panel this navigates back. Anywhere else it just deactivates the
        // object, which runs OnDisable and clears the data.
        if (GUIManager.CurrentPanel == GUIManager.Panel.UnitInfo)
        {
            this.BackClicked();
        }
        else if (this.gameObject != null)
        {
            NGUITools.SetActive(this.gameObject, false);
        }
    }

    public void BackClicked()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.ChangeTo(UnitInfoPanel.previousPanel);
        }
    }

    void Refresh()
    {
        if (levelLabel)
        {
            levelLabel.text = "Level " +_unitLevel.ToString();
        }

        if (imageSprite)
        {
            imageSprite.spriteName = PlayerUnitsManager.GetCardSprite(this._unitType);
        }

        if (unitTypeSprite)
        {
            unitTypeSprite.SetSpriteKeepProportins(PlayerUnitsManager.GetUnitInsigniaSprite(this._unitType), (int)this.insigniaIconSize.x, (int)this.insigniaIconSize.y);
        }

        if (unitStars != null)
        {
            unitStars.SetStars(this._unitRank, 7);
        }

        if (unitName != null)
        {
            unitName.text = this._unitName.ToUpper();
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = PlayerUnitsManager.GetUnitDescription(_unitType,_unitRank,this._unitLevel);
        }

        // prevRequiredXP is the XP total of the step below: the previous level at the same rank,
        // or, at level 1, the same level at the previous rank. It stays 0 at level 1, rank 1.
        CharacterStat previousStat = null;
        int prevRequiredXP = 0;
            if (_unitLevel > 1)
            {
                previousStat = CharacterManager.GetCharacterStats(this._unitType, this._unitRank, this._unitLevel -1);
                if(previousStat != null)
                {
                    prevRequiredXP = previousStat.RequiredXP;
                }
            }
            else if (this._unitRank > 1)
            {
                previousStat = CharacterManager.GetCharacterStats(this._unitType, this._unitRank - 1, this._unitLevel);
                if (previousStat != null)
                {
                    prevRequiredXP = previousStat.RequiredXP;
                } 
            }

        if (_currentStat != null)
        {
            if (health != null)
            {
                health.text = Mathf.FloorToInt(this._currentStat.MaxHealth).ToString();
            }

            if (movementSpeed != null)
            {
                movementSpeed.text = this._currentStat.MovementSpeed.ToString();
            }

            // Progress counts only XP earned since the previous step. Example: at level 3 needing
            // 350 total, with level 2 needing 200 and 260 XP earned, the text is "60 / 150 XP" and
            // the bar fill is 60 / 150 = 0.4. At level 1 the text shows the raw total.
            if(xpLabel != null)
            {
                // MAX LEVEL appears at level 10 once XP meets the requirement.
                if(_unitExperience >= _currentStat.RequiredXP && _unitLevel == 10)
                {
                    xpLabel.text = "MAX LEVEL";
                }else if(_unitLevel == 1)
                {
                    xpLabel.text = _unitExperience.ToString() + " / " + this._currentStat.RequiredXP.ToString() + " XP";
                }
                else
                {                    
                    xpLabel.text = (_unitExperience - prevRequiredXP).ToString() + " / " + (this._currentStat.RequiredXP - prevRequiredXP).ToString() + " XP";
                }
            }

            if(xpBarSprite != null)
            {              
                xpBarSprite.fillAmount = (float)(_unitExperience - prevRequiredXP) / (float)(this._currentStat.RequiredXP - prevRequiredXP);
            }
    
        }
        if (this._weaponStat != null)
        {
            if (attackRange != null)
            {
                attackRange.text = this._weaponStat.range.ToString();
            }

            if (damage != null)
            {
                // Damage shown is per-shot damage times burst size, floored; for example, 12.5
                // times 3 shows 37.
                damage.text = Mathf.FloorToInt(this._weaponStat.damage * this._weaponStat.burst_amount).ToString();
            }
        }

        if(upgradeButtonContainer != null && _currentStat != null)
        {
            // The button is hidden only at rank 6 and level 10 with the XP requirement met.
            NGUITools.SetActive(upgradeButtonContainer, !(_unitExperience >= _currentStat.RequiredXP && _unitLevel == 10 && _unitRank == 6));
        }
        if(upgradeButtonLabel != null && _currentStat != null)
        {
            // At level 10 with enough XP, the button offers a rank up instead of an upgrade.
            if(_unitLevel == 10 && _unitExperience >= _currentStat.RequiredXP)
            {
                upgradeButtonLabel.text = "RANK UP";
            }
            else
            {
                upgradeButtonLabel.text = "UPGRADE";
            }
        }

       
    }

    public void UpgradeClick()
    {
        // Collected-card previews and panels without a unit can't open the upgrade screen.
        if (collectCardView == true || this._playerUnit == null)
        {
            return;
        }

        if (GUIManager.instance == null || GUIManager.instance.unitInfoUpgradePanel == null)
        {
            return;
        }

        // Set so the upgrade screen's back step returns here. The panel is loaded before it is
        // shown.
        UnitUpgradePanel.previousPanel = GUIManager.Panel.UnitInfo;
        UnitUpgradePanel panel = GUIManager.instance.unitUpgradePanel.GetComponent<UnitUpgradePanel>();
        if (panel == null)
        {
            return;
        }
        panel.Init(_playerUnit.Id);
        GUIManager.instance.ChangeTo(GUIManager.Panel.UnitUpgrade);
    }

}
