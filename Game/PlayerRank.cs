/*
 * Animates a rank bar and resource counters from their values before the last match result up to
 * the current profile totals. Refresh builds From/To pairs from ProfileManager totals minus the
 * last-result deltas and starts RefreshRoutine. RefreshRoutine waits one second, then lerps every
 * Current value over two seconds and calls RefreshUI each frame. RefreshUI derives the rank and
 * both bar fills from CurrentXP, starts the level-up animator when the rank icon should change,
 * and, while a ResultsScreen instance exists, writes the counters into its labels. Refresh runs on
 * each enable and on each profile-loaded event, and disabling stops the animation.
 */
using UnityEngine;
using System.Collections;

public class PlayerRank : MonoBehaviour
{
    public UILabel m_RankLabel;
    public UISprite m_RankIcon;
    public UISprite m_RankBarSprite;
    public UISprite m_RankBarTargetSprite;
	public UILabel XPBoostLabel;
	public UILabel XPBoostPlusLabel;

    public Animator rankLevelUPAnimator;
  
    // Rank State.
    int CurrentRank;
    /// <summary>
    /// Rank for the XP held before the last result. RefreshUI raises it to at least 1 and uses it
    /// to decide whether the bar is pinned full at max rank.
    /// </summary>
    int FromRank;
    int ToRank;
    int MaxRank;

    // XP State.
    float CurrentXP;
    float FromXP;
    float ToXP;
    float RankFill;
    /// <summary>
    /// Fill of the target bar, which marks where XP will end inside the current rank's span while
    /// the main bar counts toward it.
    /// </summary>
    float RankTargetFill;

    // Medals State.
    float CurrentMedals;
    float FromMedals;
    float ToMedals;
    // Gold State.
    float CurrentGold;
    float FromGold;
    float ToGold;

    float CurrentSilverKeys;
    float FromSilverKeys;
    float ToSilverKeys;

    float CurrentGoldenKeys;
    float FromGoldenKeys;
    float ToGoldenKeys;

    /// <summary>
    /// Icon name for CurrentRank, written by RefreshUI and applied only when ChangeRankIconEvent
    /// runs.
    /// </summary>
    string nextLevelRankSprite;
    
    // Cached.

    Coroutine runningRefreshCoroutine;

    
    void Start()
    {
        // Subscribe.
        ProfileManager.OnProfileLoaded -= Refresh;
        // The event is static and outlives this component until OnDestroy removes the handler.
        // Removing before adding keeps at most one subscription of this instance's Refresh.
        ProfileManager.OnProfileLoaded += Refresh;
    }
    
    void OnDestroy()
    {
        // Unsubscribe.
        ProfileManager.OnProfileLoaded -= Refresh;
    }
    
    void OnEnable()
    {
        // Refresh bar UI.
        Refresh();
    }
    
    void OnDisable()
    {
        // Stops a half-run animation and clears the handle, so the next Refresh starts from the
        // stored From values.
        if (runningRefreshCoroutine != null)
        {
            StopCoroutine(runningRefreshCoroutine);
            runningRefreshCoroutine = null;
        }

        if(rankLevelUPAnimator != null)
        {
            // RefreshUI enables the animator again when it next sees an icon change.
            rankLevelUPAnimator.enabled = false;
        }
    }
    
    void Refresh()
    {
        // Get config.
        RankConfig rankConfig = ConfigData.GetRankConfig();
        
        // Sanity check.
        if (!rankConfig.HasConfig())
            return;

        // Set max rank.
        MaxRank = rankConfig.MaxRank;
        
        // Set bar amount.
        CurrentXP = FromXP = (ProfileManager.m_PlayerXP - ProfileManager.m_LastResultXP);
        ToXP = ProfileManager.m_PlayerXP;

        // Instantly set bar amount if no results screen.
        if (!m_RankBarTargetSprite)
            FromXP = CurrentXP = ToXP;

        // Get info.
        FromRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(CurrentXP));

        FromMedals = (ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals);
        ToMedals = ProfileManager.m_PlayerMedals;
        CurrentMedals = FromMedals;

        FromGold = (ProfileManager.m_PlayerGold - ProfileManager.m_LastResultGold);
        ToGold = ProfileManager.m_PlayerGold;
        CurrentGold = FromGold;
        
        FromSilverKeys = (ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys);
        ToSilverKeys = ProfileManager.m_PlayerSilverKeys;
        CurrentSilverKeys = FromSilverKeys;

        FromGoldenKeys = (ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys);
        ToGoldenKeys = ProfileManager.m_PlayerGoldenKeys;
        CurrentGoldenKeys = FromGoldenKeys;

        // Animate UI.
        if (gameObject && NGUITools.GetActive(gameObject))
        {
            // Only one routine may run, since each one writes the same Current fields.
            if (runningRefreshCoroutine != null)
                StopCoroutine(runningRefreshCoroutine);
            runningRefreshCoroutine = StartCoroutine(RefreshRoutine());
        }
    }

    /// <summary>
    /// RefreshUI only plays the hide animation and never swaps the sprite itself, so the icon
    /// changes only when this method is invoked from outside the class.
    /// </summary>
    public void ChangeRankIconEvent()
    {
        if(m_RankIcon)
        {
            m_RankIcon.SetSpriteKeepProportins(nextLevelRankSprite);
        }
    }
    
    /// <summary>
    /// Shows the starting icon before any frame of the tween so a level-up is visible as a change.
    /// </summary>
    IEnumerator RefreshRoutine()
    {
        // Show "From" icon, before animating.
        if (m_RankIcon)
            m_RankIcon.SetSpriteKeepProportins(ProfileManager.GetRankIcon(FromRank));

        // Update UI with initial values.
        RefreshUI();

        // Wait for delay.
        yield return new WaitForSeconds(1f);

        // Animate over time.
        float tweenTime = 2;
        // The factor rises by deltaTime/2 each frame, so at 60 fps it takes about 120 frames.
        // Mathf.Lerp clamps a factor over 1, so the last pass lands exactly on the To values.
        float factor = 0;
        // The loop also ends early if the target bar is destroyed mid-tween.
        while (factor < 1 && m_RankBarTargetSprite != null)
        {
            // Calculate value.
            factor += Time.deltaTime / tweenTime;
            CurrentXP = Mathf.Lerp(FromXP, ToXP, factor);
            CurrentMedals = Mathf.Lerp(FromMedals, ToMedals, factor);
            CurrentGold = Mathf.Lerp(FromGold, ToGold, factor);
            CurrentSilverKeys = Mathf.Lerp(FromSilverKeys, ToSilverKeys, factor);
            CurrentGoldenKeys = Mathf.Lerp(FromGoldenKeys, ToGoldenKeys, factor);

            // Update UI.
            RefreshUI();

            // Waits one frame between steps.
            yield return null;
        }
        
        // Update UI with final values.
        RefreshUI();

        // Cleared so Refresh and OnDisable don't stop a finished routine.
        runningRefreshCoroutine = null;
    }
    
    /// <summary>
    /// Runs on every tween frame, so it must stay cheap. Ranks are recomputed from rounded XP each
    /// call.
    /// </summary>
    void RefreshUI()
    {
        // Get rank.
        CurrentRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(CurrentXP));
        // The clamps below raise a rank under 1 to 1.
        ToRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(ToXP));

        if (FromRank < 1)
            FromRank = 1;
        if (ToRank < 1)
            ToRank = 1;
            
        // Get values to calculate fill.
        float rankXP_Current = ProfileManager.GetXPForRank(CurrentRank);
        float rankXP_Next = ProfileManager.GetXPForRank(CurrentRank + 1);
        // Width of the current rank in XP. For example, rank 3 starting at 1000 and rank 4 at 1500
        // gives a range of 500; CurrentXP 1100 fills 0.2 and ToXP 1250 targets 0.5.
        float rankXP_Range = rankXP_Next - rankXP_Current;

        // Calculate fills.
        RankFill = ((CurrentXP - rankXP_Current) / rankXP_Range);
        // At or past max rank, judged by the starting rank, the main bar is always full.
        if(FromRank >= MaxRank)
        {
            RankFill = 1;
        }
        RankTargetFill = ((ToXP - rankXP_Current) / rankXP_Range);
        // When the final rank is above the rank being shown, the target lies beyond this span, so
        // the target bar is drawn full.
        if (ToRank > CurrentRank)
        {
            RankTargetFill = 1;
        }
            
        // Update UI.
        if (m_RankLabel)
            m_RankLabel.text = "LEVEL " + CurrentRank.ToString();

        if (m_RankBarSprite)
            m_RankBarSprite.fillAmount = RankFill;

        if (m_RankBarTargetSprite)
            m_RankBarTargetSprite.fillAmount = RankTargetFill;

        if(m_RankIcon)
        {
            nextLevelRankSprite = ProfileManager.GetRankIcon(CurrentRank);
            // Each call where the shown icon differs from the current rank's icon enables the
            // animator and plays the hide state.
            if (m_RankIcon.spriteName != nextLevelRankSprite && rankLevelUPAnimator != null)
            {
                rankLevelUPAnimator.enabled = true;
                rankLevelUPAnimator.Play("Result_Rank_HideOld");
            }
        }

        // Update Results screen.
        if (ResultsScreen.instance)
            RefreshResultScreen();

        if(XPBoostLabel != null)
		{
			// Both boost labels follow the same profile flag on every refresh.
			XPBoostLabel.enabled = ProfileManager.day1XPBoost;
			
		}

		if(XPBoostPlusLabel != null)
		{
			XPBoostPlusLabel.enabled = ProfileManager.day1XPBoost;
		}
    }
    
    /// <summary>
    /// Reward labels show the part not yet counted, so as the tween runs the player totals rise and
    /// the rewards shrink. For example, gold from 200 to 250 at factor 0.4 shows 220 and a reward
    /// of 30.
    /// </summary>
    void RefreshResultScreen()
    {
        // Setup labels in results screen.
        
        if (!ResultsScreen.instance)
            return;
            
        // XP.
        if (ResultsScreen.instance.m_RewardXPLabel)
            {
            // Floor of what remains. At the end the difference is 0, and SetRewardLabel then
            // writes empty text.
            int diff = Mathf.FloorToInt(ToXP - CurrentXP);
                ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardXPLabel,
                diff,
                " XP");
                }
                
        // Medals.
        if (ResultsScreen.instance.m_PlayerMedalsLabel)
            ResultsScreen.instance.m_PlayerMedalsLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentMedals)).ToString();
            
        if (ResultsScreen.instance.m_RewardMedalsLabel)
        {
            int diff = Mathf.FloorToInt(ToMedals - CurrentMedals);
            // The singular postfix is used only when the remaining difference is exactly 1.
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardMedalsLabel,
                diff,
                " Medals",
                " Medal");
            
        }
            
        // Gold.
        if (ResultsScreen.instance.m_PlayerGoldLabel)
            ResultsScreen.instance.m_PlayerGoldLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentGold)).ToString();

        if (ResultsScreen.instance.m_RewardGoldLabel)
        {
            int diff = Mathf.FloorToInt(ToGold - CurrentGold);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardGoldLabel,
                diff,
                " Gold");
        }

        // Silver Keys.
        if (ResultsScreen.instance.m_PlayerSilverKeysLabel)
            ResultsScreen.instance.m_PlayerSilverKeysLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentSilverKeys)).ToString();

        if (ResultsScreen.instance.m_RewardSilverKeysLabel)
        {
            int diff = Mathf.FloorToInt(ToSilverKeys - CurrentSilverKeys);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardSilverKeysLabel,
                diff,
                " Silver Keys",
                " Silver Key");
        }

        // Golden Keys.
        if (ResultsScreen.instance.m_PlayerGoldenKeysLabel)
            ResultsScreen.instance.m_PlayerGoldenKeysLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentGoldenKeys)).ToString();

        if (ResultsScreen.instance.m_RewardGoldenKeysLabel)
        {
            int diff = Mathf.FloorToInt(ToGoldenKeys - CurrentGoldenKeys);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardGoldenKeysLabel,
                diff,
                " Golden Keys",
                " Golden Key");
        }
    }
}
