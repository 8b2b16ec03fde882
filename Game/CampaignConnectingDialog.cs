/*
 * Fills the three battle labels each time the dialog is enabled. A tutorial match gets fixed text;
 * any other match copies the battle fields from the statically held selected campaign item.
 */
using UnityEngine;

public class CampaignConnectingDialog : MonoBehaviour
{
    public UILabel m_BattleTitleLabel;
    public UILabel m_BattleNameLabel;
    public UILabel m_BattleDescriptionLabel;

    void OnEnable()
    {
        Refresh();
    }


    /// <summary>
    /// Each label is optional and is skipped when unassigned. With no selected campaign item, the
    /// non-tutorial branch writes empty strings rather than leaving the text from the previous time
    /// the dialog was shown.
    /// </summary>
    private void Refresh()
    {
        // If Tutorial
        if (NGNetworkManager.instance._matchType == MatchType.Tutorial)
        {
            if (m_BattleTitleLabel)
                m_BattleTitleLabel.text = "Stardate #3105";

            if (m_BattleNameLabel)
                m_BattleNameLabel.text = "Escalation Begins";

            if (m_BattleDescriptionLabel)
                m_BattleDescriptionLabel.text = "Welcome to war, soldier.";
        }
        else
        {
            if (m_BattleTitleLabel)
                m_BattleTitleLabel.text = CampaignItem.m_SelectedItem == null ? string.Empty : CampaignItem.m_SelectedItem.m_BattleTitle;

            if (m_BattleNameLabel)
                m_BattleNameLabel.text = CampaignItem.m_SelectedItem == null ? string.Empty : CampaignItem.m_SelectedItem.m_BattleName;

            if (m_BattleDescriptionLabel)
                m_BattleDescriptionLabel.text = CampaignItem.m_SelectedItem == null ? string.Empty : CampaignItem.m_SelectedItem.m_BattleDescription;
        }
    }
}
