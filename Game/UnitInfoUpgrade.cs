/*
 * Shows one player unit's card, level, rank stars, XP and combat stats, and animates the change
 * when that unit is upgraded. Init or InitStats load the unit's character and weapon stats and
 * Refresh draws them. StartUpgrading stores the upgraded unit and its stats and starts
 * UpgradeRoutine, which tweens XP and stats over two seconds, stepping levels and calling
 * RefreshUpgrade each frame. The internal static flags waitingForUpgradeData and delayedUpgrade
 * can be set from outside the class: the first keeps the continue button hidden until
 * onUnitUpdated reports the unit, and the second lets an upgrade requested while the object is
 * inactive start in OnEnable.
 */
using UnityEngine;
using System.Collections;
using CharacterModule;
using WeaponModule;

public class UnitInfoUpgrade : MonoBehaviour
{
    /// <summary>
    /// Stats for the level being shown; during UpgradeRoutine this is reloaded one level at a time
    /// as the tweened XP crosses each RequiredXP.
    /// </summary>
    private CharacterStat _currentStat = null;
    private WeaponStat _weaponStat = null;

    /// <summary>
    /// Stats after the upgrade, looked up in StartUpgrading from the upgraded unit's type, rank and
    /// level; RefreshUpgrade draws nothing while this or _upgradeWeaponStat is null.
    /// </summary>
    private CharacterStat _upgradeStat = null;
    private WeaponStat _upgradeWeaponStat = null;
    private PlayerUnitsModule.PlayerUnit _playerUnit = null;
    private string _unitName = "UNKNOWN";
    private CharacterModule.CharacterManager.CharacterTypes _unitType = CharacterModule.CharacterManager.CharacterTypes.NONE;

    private int _unitLevel = 0;
    private int _unitRank = 0;
    private int _unitExperience = 0;

    private PlayerUnitsModule.PlayerUnit _upgradeUnit = null;

    /// <summary>
    /// Cumulative RequiredXP of the level before the shown one, used by RefreshUpgrade as the zero
    /// point of the XP bar; Refresh declares its own local instead.
    /// </summary>
    private int previousStatXP = 0;

    /// <summary>
    /// True when the upgraded unit is at level 1 with 0 XP, which StartUpgrading treats as a
    /// rank-up; it pins the displayed XP to 0 and the level label to 1.
    /// </summary>
    private bool _rankLvlUP = false;
    private bool _maxLevel = false;

    /// <summary>
    /// XP before the upgrade, the start point of the XP tween.
    /// </summary>
    private int _upgradeFromXP = 0;
    private int _upgradeToXP = 0;

    /// <summary>
    /// Each stat has a from value (before upgrade), a to value (after) and a current value that
    /// UpgradeRoutine lerps between them; RefreshUpgrade prints the current value and its gap to
    /// the upgraded stat.
    /// </summary>
    private float _fromHealth = 0;
    private float _toHealth = 0;

    private float _currentHealth = 0;

    private float _fromAttackRange = 0;
    private float _toAttackRange = 0;

    private float _currentAttackRange = 0;

    private float _fromMovementSpeed = 0;
    private float _toMovementSpeed = 0;

    private float _currentMovementSpeed = 0;

    private float _fromDamage = 0;
    private float _toDamage = 0;

    private float _currentDamage = 0;

    // Info data
    [HeaderAttribute("Info data")]
    public UILabel unitName = null;
    public UILabel statsHeaderLabel = null;
    public UILabel descriptionLabel = null;
    public UILabel levelLabel = null;
    public UISprite imageSprite = null;
    public UnitStars unitStars = null;
    public UISprite unitTypeSprite = null;
    public UILabel health = null;
    public UILabel movementSpeed = null;
    public UILabel attackRange = null;
    public UILabel damage = null;
    /// <summary>
    /// Box handed to SetSpriteKeepProportins for the insignia; each component is truncated to int.
    /// </summary>
    public Vector2 insigniaIconSize = new Vector2(100, 100);

    [HeaderAttribute("UpgradeStats")]
    public GameObject continueButtonContainer = null;
    public GameObject upgradeContainer = null;
    public UILabel levelUPLabel = null;
    public UILabel upgradeHealth = null;
    public UILabel upgradeMovementSpeed = null;
    public UILabel upgradeAttackRange = null;
    public UILabel upgradeDamage = null;

    [HeaderAttribute("Misc")]
    public UILabel xpLabel = null;
    public UISprite xpBarSprite = null;

    /// <summary>
    /// While true the continue button stays hidden and UpgradeRoutine skips its closing Init;
    /// OnUnitUpdated and ClearData set it back to false.
    /// </summary>
    internal static bool waitingForUpgradeData = false;
    /// <summary>
    /// StartUpgrading sets this even when it starts the routine at once; ClearData on disable
    /// resets it, so it only carries an upgrade across an inactive period.
    /// </summary>
    internal static bool delayedUpgrade = false;

    /// <summary>
    /// Panel that BackClicked returns to.
    /// </summary>
    internal static GUIManager.Panel previousPanel = GUIManager.Panel.SquadSelection;

    void Start()
    {
        // Subscribed for the component's whole lifetime, so updates also arrive while it is
        // inactive, but ClearData has nulled _playerUnit by then, so OnUnitUpdated ignores them
        // until Init runs again.
        PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated += OnUnitUpdated;
    }

    void OnDestroy()
    {
        PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated -= OnUnitUpdated;
    }

    void OnEnable()
    {
        // Draws the pre-upgrade values first, so the routine starts from what was on screen.
        Refresh();

        if (delayedUpgrade && gameObject != null && gameObject.activeSelf)
        {
            delayedUpgrade = false;

            // Only one routine may run; a routine already started by StartUpgrading is left as is.
            if (runningUpgradeCoroutine == null)
            {
                runningUpgradeCoroutine = StartCoroutine(UpgradeRoutine());
            }
        }
    }

    void OnDisable()
    {
        // Resets the shown unit and the static flags, so reopening the panel needs Init or
        // StartUpgrading again.
        ClearData();

        if (runningUpgradeCoroutine != null)
        {
            StopCoroutine(this.UpgradeRoutine());
        }

        // Clearing these lets the next StartUpgrading or OnEnable start a fresh routine.
        runningUpgradeCoroutine = null;
        upgradeInProgress = false;

        // Upgrade UI.
        ShowStats(false);
    }

    /// <summary>
    /// Resets the unit identity and header, but keeps _upgradeUnit and the upgrade stats until the
    /// next StartUpgrading replaces them.
    /// </summary>
    private void ClearData()
    {
        _playerUnit = null;
        _currentStat = null;
        _unitType = CharacterModule.CharacterManager.CharacterTypes.NONE;
        _unitLevel = 0;
        _unitRank = 0;

        waitingForUpgradeData = false;
        delayedUpgrade = false;

        ShowHeader(HeaderState.STATS);
    }

    /// <summary>
    /// Looks up the unit by id and closes the panel when it is unknown; otherwise shows its stored
    /// type, level and rank.
    /// </summary>
    internal void Init(string unitID)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so calls
        // arriving after destruction return here.
        if (this == null)
        {
            return;
        }

        _playerUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(unitID);
        if (_playerUnit == null)
        {
            CloseForcefully();
            return;
        }

        InitStats(_playerUnit.Type, _playerUnit.Level, _playerUnit.Rank);
    }

    /// <summary>
    /// Takes type, level and rank directly, so stats can be shown for values other than the stored
    /// unit's; experience comes from _playerUnit when set and is 0 otherwise.
    /// </summary>
    internal void InitStats(CharacterModule.CharacterManager.CharacterTypes type, int level, int rank)
    {
        if (this == null)
        {
            return;
        }

        _unitType = type;
        _unitLevel = level;
        _unitRank = rank;

        if (_playerUnit != null)
        {
            _unitExperience = _playerUnit.Experience;
        }
        else
        {
            _unitExperience = 0;
        }

        // A failed character or weapon lookup closes the panel and returns, leaving type, level
        // and rank already updated.
        _currentStat = CharacterManager.GetCharacterStats(_unitType, _unitRank, _unitLevel);
        if (_currentStat == null)
        {
            CloseForcefully();
            return;
        }

        _unitName = _currentStat.Name;
        _weaponStat = WeaponModule.WeaponManager.instance.GetWeaponStats(_currentStat.Weapon, _unitRank, _unitLevel);
        if (_weaponStat == null)
        {
            CloseForcefully();
            return;
        }

        // Both flags drive the level label's colour and text, so they are reset before any redraw.
        _maxLevel = false;
        _rankLvlUP = false;

        // Upgrade UI.
        ShowStats(false);

        if (gameObject != null && gameObject.activeSelf)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Hiding the upgrade container also brings back the stats header; showing it leaves the header
    /// to ShowHeader.
    /// </summary>
    private void ShowStats(bool visible)
    {
        if (upgradeContainer != null)
        {
            NGUITools.SetActive(upgradeContainer, visible);
        }

        if (!visible && statsHeaderLabel != null)
        {
            NGUITools.SetActive(statsHeaderLabel, true);
        }
    }

    private enum HeaderState
    {
        STATS = 0,
        LEVELUP = 1,
        RANKUP = 2
    }

    /// <summary>
    /// Exactly one of the two labels ends up active; any state other than STATS shows levelUPLabel,
    /// with "RANK UP!" for every state except LEVELUP.
    /// </summary>
    private void ShowHeader(HeaderState headerState)
    {
        if (statsHeaderLabel != null)
        {
            NGUITools.SetActive(statsHeaderLabel, headerState == HeaderState.STATS);
        }

        if (levelUPLabel != null)
        {
            NGUITools.SetActive(levelUPLabel, headerState != HeaderState.STATS);

            if (headerState == HeaderState.LEVELUP)
            {
                levelUPLabel.text = "LEVEL UP!";
            }
            else
            {
                levelUPLabel.text = "RANK UP!";
            }
        }
    }

    /// <summary>
    /// Toggles the same two labels as ShowHeader but leaves the level-up label's text unchanged.
    /// </summary>
    private void ShowRankUP(bool show)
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

    /// <summary>
    /// oldPlayer is the unit before the upgrade and upgradeUnit the one after; the old stats are
    /// drawn first via InitStats, then the upgraded stats are loaded as the tween target.
    /// </summary>
    internal void StartUpgrading(PlayerUnitsModule.PlayerUnit oldPlayer, PlayerUnitsModule.PlayerUnit upgradeUnit)
    {
        if (oldPlayer == null || upgradeUnit == null)
        {
            return;
        }

        _playerUnit = oldPlayer;
        InitStats(oldPlayer.Type, oldPlayer.Level, oldPlayer.Rank);

        _upgradeUnit = upgradeUnit;
        _upgradeStat = CharacterManager.GetCharacterStats(upgradeUnit.Type, upgradeUnit.Rank, upgradeUnit.Level);
        _upgradeWeaponStat = _upgradeStat == null ? null : WeaponModule.WeaponManager.instance.GetWeaponStats(_upgradeStat.Weapon, upgradeUnit.Rank, upgradeUnit.Level);
        
        // Without upgraded stats the container stays hidden and no routine starts, so only the old
        // stats remain on screen.
        if (_upgradeStat == null)
        {
            return;
        }

        // For example an upgraded unit at level 1 with 0 XP counts as a rank-up, while one at
        // level 3 with 500 XP does not.
        _rankLvlUP = _upgradeUnit.Level == 1 && _upgradeUnit.Experience == 0;

        // Upgrade UI.
        ShowStats(true);
        ShowHeader(HeaderState.STATS);

        // Lock back button.
        if(continueButtonContainer != null)
        {
            NGUITools.SetActive(continueButtonContainer, !waitingForUpgradeData);
        }

        delayedUpgrade = true;

        // When inactive, delayedUpgrade makes OnEnable start the routine; when a routine is
        // already running, it picks up the new _upgradeUnit and stats once its loading-dialog wait
        // ends.
        if (gameObject != null && gameObject.activeSelf && runningUpgradeCoroutine == null)
        {
            runningUpgradeCoroutine = StartCoroutine(UpgradeRoutine());
        }
    }

    /// <summary>
    /// Navigates back when the unit-info panel is current; otherwise it only deactivates this
    /// object.
    /// </summary>
    private void CloseForcefully()
    {
        if (GUIManager.CurrentPanel == GUIManager.Panel.UnitInfo)
        {
            BackClicked();
        }
        else if (gameObject != null)
        {
            NGUITools.SetActive(gameObject, false);
        }
    }

    public void BackClicked()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.ChangeTo(previousPanel);
        }
    }

    /// <summary>
    /// Hands the unit's id to UnitInfoPanel before switching to it, so that panel opens on the same
    /// unit.
    /// </summary>
    public void ContinueClicked()
    {
        if (GUIManager.instance != null)
        {
            UnitInfoPanel unitInfoPanel = GUIManager.instance.unitInfoPanel.GetComponent<UnitInfoPanel>();
            if (unitInfoPanel != null && _playerUnit != null)
            {
                unitInfoPanel.Init(_playerUnit.Id);
            }

            GUIManager.instance.ChangeTo(GUIManager.Panel.UnitInfo);
        }
    }

    /// <summary>
    /// Only updates for the unit being shown matter. Once the tween phase has begun, the running
    /// routine is left alone and, because the wait flag is now false, it calls Init at its end.
    /// Otherwise the upgrade is replayed from the stored pre-upgrade unit to the fresh one; while a
    /// routine is still waiting on the loading dialog, StartUpgrading only swaps in the new target.
    /// </summary>
    void OnUnitUpdated(string unitID)
    {
        if (this == null || _playerUnit == null || _playerUnit.Id != unitID)
        {
            return;
        }

        // Unlock back button.
        waitingForUpgradeData = false;
        
        if (runningUpgradeCoroutine != null && upgradeInProgress)
        {
            return;
        }
        
        if(continueButtonContainer != null)
        {
            NGUITools.SetActive(continueButtonContainer, true);
        }

        PlayerUnitsModule.PlayerUnit currentUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(unitID);
        this.StartUpgrading(_playerUnit, currentUnit);
    }

    /// <summary>
    /// Draws the static view. XP is shown within the current level: cumulative XP minus the
    /// previous level's RequiredXP. For example level 3, previous RequiredXP 300, current 700,
    /// experience 450 gives "150 / 400 XP" and a bar at 0.375.
    /// </summary>
    private void Refresh()
    {
        // Fill stats about character.
        if (levelLabel)
        {
            levelLabel.text = "Level " + _unitLevel;
        }

        if (imageSprite)
        {
            imageSprite.spriteName = PlayerUnitsModule.PlayerUnitsManager.GetCardSprite(_unitType);
        }

        if (unitTypeSprite)
        {
            unitTypeSprite.SetSpriteKeepProportins(PlayerUnitsModule.PlayerUnitsManager.GetUnitInsigniaSprite(_unitType), (int)insigniaIconSize.x, (int)insigniaIconSize.y);
        }

        if (unitStars != null)
        {
            unitStars.SetStars(_unitRank, 7);
        }

        if (unitName != null)
        {
            unitName.text = _unitName.ToUpper();
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = PlayerUnitsModule.PlayerUnitsManager.GetUnitDescription(_unitType, _unitRank, _unitLevel);
        }

        CharacterStat previousStat = null;
        int previousStatXP = 0;

        // Level 1 has no previous level, so its XP base stays 0.
        if (_unitLevel > 1)
        {
            previousStat = CharacterManager.GetCharacterStats(_unitType, _unitRank, _unitLevel - 1);
            if (previousStat != null)
            {
                previousStatXP = previousStat.RequiredXP;
            }
        }

        if (_currentStat != null)
        {
            if (xpLabel != null)
            {
                if (_rankLvlUP)
                {
                    xpLabel.text = "0 / " + _upgradeStat.RequiredXP + " XP";
                }
                else if (_unitExperience >= _currentStat.RequiredXP && _unitLevel == 10)
                {
                    xpLabel.text = "MAX LEVEL";
                }
                else
                {
                    if (_unitLevel == 1)
                    {
                        xpLabel.text = _unitExperience + " / " + _currentStat.RequiredXP + " XP";
                    }
                    else
                    {
                        xpLabel.text = (_unitExperience - previousStatXP) + " / " + (_currentStat.RequiredXP - previousStatXP) + " XP";
                    }
                }
            }

            // Fill our XP bar
            if (xpBarSprite != null)
            {
                if (_rankLvlUP)
                {
                    xpBarSprite.fillAmount = 0;
                }
                else
                {
                    xpBarSprite.fillAmount = (float)(_unitExperience - previousStatXP) / (float)(_currentStat.RequiredXP - previousStatXP);
                }
            }
        }

        if (continueButtonContainer != null)
        {
            // Also hidden when the unit is at rank 6, level 10 with full XP.
            NGUITools.SetActive(continueButtonContainer, !waitingForUpgradeData && (!(_unitExperience >= _currentStat.RequiredXP && _unitLevel == 10 && _unitRank == 6)));
        }
    }

    /// <summary>
    /// Non-null from the start of UpgradeRoutine until it ends; upgradeInProgress is true only once
    /// the loading dialog has closed and the tween phase has begun.
    /// </summary>
    Coroutine runningUpgradeCoroutine = null;
    bool upgradeInProgress = false;

    /// <summary>
    /// Waits for the upgrade loading dialog to close plus one more frame, snapshots the old and new
    /// values, pauses one second, then tweens for two seconds and finally snaps level and stars to
    /// the upgraded unit.
    /// </summary>
    IEnumerator UpgradeRoutine()
    {
        upgradeInProgress = false;
        while (GUIManager.instance && NGUITools.GetActive(GUIManager.instance.unitUpgradeLoadingDialog))
        {
            yield return null;
        }

        yield return null;

        upgradeInProgress = true;

        // The rank switches first, so every stat lookup during the tween uses the new rank.
        _unitRank = _upgradeUnit.Rank;

        _upgradeFromXP = _unitExperience;
        _upgradeToXP = _upgradeUnit.Experience;

        _fromHealth = Mathf.FloorToInt(_currentStat.MaxHealth);
        _fromMovementSpeed = _currentStat.MovementSpeed;
        _fromAttackRange = _weaponStat.range;
        // Damage is per shot times burst_amount; 12 damage with a burst of 3 shows as 36.
        _fromDamage = _weaponStat.damage * _weaponStat.burst_amount;

        _toHealth = Mathf.FloorToInt(_upgradeStat.MaxHealth);
        _toMovementSpeed = _upgradeStat.MovementSpeed;
        _toAttackRange = _upgradeWeaponStat.range;
        _toDamage = _upgradeWeaponStat.damage * _upgradeWeaponStat.burst_amount;

        // During the one-second pause the labels show the upgraded values with blank differences;
        // the tween then runs up from the old values.
        _currentHealth = _toHealth;
        _currentMovementSpeed = _toMovementSpeed;
        _currentAttackRange = _toAttackRange;
        _currentDamage = _toDamage;

        if (upgradeHealth != null)
        {
            upgradeHealth.text = string.Empty;
        }

        if (upgradeMovementSpeed != null)
        {
            upgradeMovementSpeed.text = string.Empty;
        }

        if (upgradeAttackRange != null)
        {
            upgradeAttackRange.text = string.Empty;
        }

        if (upgradeDamage != null)
        {
            upgradeDamage.text = string.Empty;
        }

        // The XP base is recomputed for the upgraded unit's type at the new rank.
        previousStatXP = 0;

        if (_unitLevel > 1)
        {
            CharacterStat previousStat = CharacterModule.CharacterManager.GetCharacterStats(_upgradeUnit.Type, _unitRank, _unitLevel - 1);
            if (previousStat != null)
            {
                previousStatXP = previousStat.RequiredXP;
            }
        }

        RefreshUpgrade();

        if (unitStars != null && _playerUnit != null)
        {
            if (_rankLvlUP)
            {
                unitStars.SetStars(_unitRank, _unitRank);
            }
            else
            {
                unitStars.SetStars(_unitRank, 7);
            }
        }

        if (_rankLvlUP)
        {
            ShowHeader(HeaderState.RANKUP);
        }

        yield return new WaitForSeconds(1.0f);

        float tweenTime = 2f;
        float animLerp = 0;

        // Each frame advances by deltaTime / 2 seconds, clamped to 1; the loop also ends if
        // _upgradeUnit becomes null.
        while (_upgradeUnit != null && animLerp < 1f)
        {
            animLerp += Time.deltaTime / tweenTime;

            if (animLerp > 1f)
            {
                animLerp = 1f;
            }

            // Lerps from the old XP to the upgraded unit's current Experience, truncated to int;
            // from 200 to 800 at 0.5 gives 500.
            _unitExperience = (int)Mathf.Lerp(_upgradeFromXP, _upgradeUnit.Experience, animLerp);

            if (_rankLvlUP)
            {
                // With XP pinned at 0 during a rank-up, no level threshold is crossed.
                _unitExperience = 0;
            }

            _currentHealth = Mathf.Lerp(_fromHealth, _toHealth, animLerp);
            _currentAttackRange = Mathf.Lerp(_fromAttackRange, _toAttackRange, animLerp);
            _currentMovementSpeed = Mathf.Lerp(_fromMovementSpeed, _toMovementSpeed, animLerp);
            _currentDamage = Mathf.Lerp(_fromDamage, _toDamage, animLerp);

            // At most one level is gained per frame, and the old RequiredXP becomes the new base,
            // so a jump over several thresholds steps up over several frames; at level 10 the
            // level stays and _maxLevel is set.
            if (_unitExperience >= _currentStat.RequiredXP)
            {
                // LEVEL UP
                if (_unitLevel != 10)
                {
                    _unitLevel++;
                    ShowHeader(HeaderState.LEVELUP);
                }

                if (_unitLevel == 10)
                {
                    _maxLevel = true;
                }
                else
                {
                    _maxLevel = false;
                }

                previousStatXP = _currentStat.RequiredXP;

                _currentStat = CharacterModule.CharacterManager.GetCharacterStats(_upgradeUnit.Type, _unitRank, _unitLevel);
            }

            this.RefreshUpgrade();

            yield return null;
        }

        // After the tween the level snaps to the upgraded unit's own level, whatever the stepping
        // reached.
        _unitLevel = _upgradeUnit.Level;

        this.RefreshUpgrade();
        
        if (unitStars != null && _upgradeUnit != null)
        {
            if (_unitRank != _upgradeUnit.Rank)
            {
                unitStars.SetStars(_unitRank, _upgradeUnit.Rank);
            }
            else
            {
                unitStars.SetStars(_upgradeUnit.Rank, 7);
            }
        }

        runningUpgradeCoroutine = null;
        upgradeInProgress = false;

        // Once the data has arrived, Init reloads the unit from the manager and redraws the static
        // view; otherwise OnUnitUpdated does this later.
        if (!waitingForUpgradeData)
        {
            Init(_playerUnit.Id);
        }
    }

    /// <summary>
    /// Draws the tweened values; each difference is the upgraded stat minus the current value,
    /// floored and left blank when zero, so current health 120.4 toward 150 shows 29.
    /// </summary>
    private void RefreshUpgrade()
    {
        if (_currentStat == null || _upgradeUnit == null || _upgradeStat == null || _upgradeWeaponStat == null)
        {
            return;
        }

        int diff = 0;

        // Fill current stats
        if (health != null)
        {
            health.text = Mathf.FloorToInt(_currentHealth).ToString();
        }

        if (attackRange != null)
        {
            attackRange.text = Mathf.FloorToInt(_currentAttackRange).ToString();
        }

        if (movementSpeed != null)
        {
            movementSpeed.text = Mathf.FloorToInt(_currentMovementSpeed).ToString();
        }

        if (damage != null)
        {
            damage.text = Mathf.FloorToInt(_currentDamage).ToString();
        }
        
        // Fill diffrence in stats
        if (upgradeHealth != null)
        {
            diff = Mathf.FloorToInt(_upgradeStat.MaxHealth - _currentHealth);
            upgradeHealth.text = diff == 0 ? string.Empty : diff.ToString();
        }

        if (upgradeAttackRange != null)
        {
            diff = Mathf.FloorToInt(_upgradeWeaponStat.range - _currentAttackRange);
            upgradeAttackRange.text = diff == 0 ? string.Empty : diff.ToString();
        }

        if (upgradeMovementSpeed != null)
        {
            diff = Mathf.FloorToInt(_upgradeStat.MovementSpeed - _currentMovementSpeed);
            upgradeMovementSpeed.text = diff == 0 ? string.Empty : diff.ToString();
        }

        if (upgradeDamage != null)
        {
            diff = Mathf.FloorToInt((_upgradeWeaponStat.damage * _upgradeWeaponStat.burst_amount) - _currentDamage);
            upgradeDamage.text = diff == 0 ? string.Empty : diff.ToString();
        }

        // Fill our level
        if (levelLabel)
        {
            // A rank-up shows level 1; the label is green for a rank-up or max level and orange
            // otherwise.
            levelLabel.text = "Level " + ((_rankLvlUP == false) ? _unitLevel : 1);

            if (_rankLvlUP || _maxLevel)
            {
                levelLabel.color = new Color(0, 1, 0);
            }
            else
            {
                levelLabel.color = new Color(1, 0.6f, 0);
            }
        }

        if (_currentStat != null)
        {
            if (xpLabel != null)
            {
                if (_rankLvlUP)
                {
                    xpLabel.text = "0 / " + _upgradeStat.RequiredXP + " XP";
                }
                else if (_unitLevel == 1)
                {
                    // "n0" prints the XP with group separators and no decimals, following the
                    // current culture.
                    xpLabel.text = _unitExperience.ToString("n0") + " / " + _currentStat.RequiredXP + " XP";
                }
                else
                {
                    xpLabel.text = (_unitExperience - previousStatXP).ToString("n0") + " / " + (_currentStat.RequiredXP - previousStatXP) + " XP";
                }
            }

            // Fill our XP bar
            if (xpBarSprite != null)
            {
                if (_rankLvlUP)
                {
                    xpBarSprite.fillAmount = 0;
                }
                else
                {
                    xpBarSprite.fillAmount = (float)(_unitExperience - previousStatXP)/(float)(_currentStat.RequiredXP - previousStatXP);
                }
            }
        }
    }

    /// <summary>
    /// Sets the upgrade panel to return here, initialises it with this unit's id, then switches to
    /// it.
    /// </summary>
    public void UpgradeClick()
    {
        if (_playerUnit == null)
        {
            return;
        }

        UnitUpgradePanel.previousPanel = GUIManager.Panel.UnitInfo;

        UnitUpgradePanel unitUpgradePanel = GUIManager.instance.unitUpgradePanel.GetComponent<UnitUpgradePanel>();
        if (unitUpgradePanel == null)
        {
            return;
        }

        unitUpgradePanel.Init(_playerUnit.Id);

        GUIManager.instance.ChangeTo(GUIManager.Panel.UnitUpgrade);
    }
}
