/*
 * Fills the victory or defeat panel from ProfileManager totals and last-match deltas, shows only
 * the reward rows that changed, and fits the grid's cell height to the visible rows. Awake
 * publishes the component in the static instance, through which PlayerRank later overwrites these
 * labels while it animates. SetRewardLabel is shared by both classes: it formats a signed amount
 * with a unit and colors it positive or negative.
 */
using UnityEngine;
using System.Text;

public class ResultsScreen : MonoBehaviour
{

    /// <summary>
    /// Set by the last Awake and never cleared in this class.
    /// </summary>
    public static ResultsScreen instance;

    [Header("Items")]
    public GameObject m_PlayerRank;
    public GameObject m_PlayerMedals;
    public GameObject m_PlayerGold;
    public GameObject m_PlayerSilverKeys;
    public GameObject m_PlayerGoldenKeys;

    [Header("Labels")]
    public UILabel m_ResultLabel;

    [Space()]
    public UILabel m_PlayerRankLabel;
    public UILabel m_PlayerMedalsLabel;
    public UILabel m_PlayerGoldLabel;
    public UILabel m_PlayerSilverKeysLabel;
    public UILabel m_PlayerGoldenKeysLabel;

    [Space()]
    public UILabel m_RewardXPLabel;
    public UILabel m_RewardMedalsLabel;
    public UILabel m_RewardGoldLabel;
    public UILabel m_RewardSilverKeysLabel;
    public UILabel m_RewardGoldenKeysLabel;

    [Header("Grid")]
    public UIGrid m_Grid;
    public UIWidget m_GridBackground;
    
    [Header("Colors")]
    public Color m_ColorPositive = Color.green;
    public Color m_ColorNegative = Color.red;

    StringBuilder sb = new StringBuilder();
	/// <summary>
	/// Set on every enable and never cleared here.
	/// </summary>
	internal static bool playedGame;
    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        Refresh();
		playedGame = true;
    }

    /// <summary>
    /// A value of 0 gives empty text, colored positive. The singular postfix applies only to
    /// exactly 1, so -1 uses the plural.
    /// </summary>
    internal void SetRewardLabel(UILabel label, int value, string postfix, string postfixsingle = null)
    {
        if (!label)
            return;

        // Resetting Length reuses one builder for every label.
        sb.Length = 0;
        if (value != 0)
        {
            sb.AppendNumber(value, true, false);
            if (postfixsingle != null && value == 1)
            {
                sb.Append(postfixsingle);
            }
            else
            {
                sb.Append(postfix);
            }
        }

        label.text = sb.ToString();
        // Zero counts as positive.
        label.color = (value >= 0) ? m_ColorPositive : m_ColorNegative;
    }

    void Refresh()
    {
        // Set result label.
        if (m_ResultLabel)
            m_ResultLabel.text = (GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen ? "VICTORY" : "DEFEAT");
		
        // Set rank label.
        if (m_PlayerRankLabel)
        {
            sb.Length = 0;
            sb.Append("LEVEL ").AppendNumber(ProfileManager.m_PlayerRank, false, false);
            m_PlayerRankLabel.text = sb.ToString();
        }
        
        // Set XP reward.
        SetRewardLabel(m_RewardXPLabel, ProfileManager.m_LastResultXP, " XP");

        // Starts at 1 for the XP row, which is always shown.
        int itemCount = 1;

        // Set Medals reward.
        bool isRanked = NGNetworkManager.instance._matchType == MatchType.RankedMatch;
        // Medals appear only in ranked matches and only when they changed.
        if (isRanked && ProfileManager.m_LastResultMedals != 0)
        {
            NGUITools.SetActive(m_PlayerMedals, true);
            ++itemCount;

            if (m_PlayerMedalsLabel)
                m_PlayerMedalsLabel.text = (ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals).ToString();

            SetRewardLabel(m_RewardMedalsLabel, ProfileManager.m_LastResultMedals, " Medals", " Medal");
        }
        else
        {
            NGUITools.SetActive(m_PlayerMedals, false);
        }

        // Set Gold reward.
        if (ProfileManager.m_LastResultGold != 0)
        {
            NGUITools.SetActive(m_PlayerGold, true);
            ++itemCount;

            if (m_PlayerGoldLabel)
                m_PlayerGoldLabel.text = (ProfileManager.m_PlayerGold - ProfileManager.m_LastResultGold).ToString();

            SetRewardLabel(m_RewardGoldLabel, ProfileManager.m_LastResultGold, " Gold");
        }
        else
        {
            NGUITools.SetActive(m_PlayerGold, false);
        }

        // Set Silver Keys reward.
        if (ProfileManager.m_LastResultSilverKeys != 0)
        {
            NGUITools.SetActive(m_PlayerSilverKeys, true);
            ++itemCount;


            if (m_PlayerSilverKeysLabel)
                m_PlayerSilverKeysLabel.text = (ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys).ToString();

            SetRewardLabel(m_RewardSilverKeysLabel, ProfileManager.m_LastResultSilverKeys, " Silver Keys", " Silver Key");
        }
        else
        {
            NGUITools.SetActive(m_PlayerSilverKeys, false);
        }

        // Set Golden Keys reward.
        if (ProfileManager.m_LastResultGoldenKeys != 0)
        {
            NGUITools.SetActive(m_PlayerGoldenKeys, true);
            ++itemCount;

            if (m_PlayerGoldenKeysLabel)
                m_PlayerGoldenKeysLabel.text = (ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys).ToString();

            SetRewardLabel(m_RewardGoldenKeysLabel, ProfileManager.m_LastResultGoldenKeys, " Golden Keys", " Golden Key");
        }
        else
        {
            NGUITools.SetActive(m_PlayerGoldenKeys, false);
        }
        
        // Update grid.
        if (m_Grid)
        {
            // Adjust grid height.
            if (m_GridBackground)
            {
                // Get height.
                float height = m_GridBackground.height;
                
                // Calculate height per item.
                float itemHeight = (height / itemCount);
                
                // Round value, usually we want multiples of a small number, like 5 or 10.
                itemHeight /= 10.0f;
                // Cell height is rounded down to a multiple of 10. For example, a background of
                // 250 with 3 rows gives 83.3, then 8.33, then 8, then 80.
                itemHeight = Mathf.Floor(itemHeight);
                itemHeight *= 10.0f;
                
                // Apply new height.
                m_Grid.cellHeight = itemHeight;
            }

            // Reposition.
            m_Grid.RepositionInstant();
        }
    }
}
