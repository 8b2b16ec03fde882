/*
 * Shows a match countdown as minutes:seconds. On enable it shows a default, or the battle duration
 * for a campaign match with a selected item. Each frame of a started match it shows MatchManager's
 * time left, and it hides the label during a tutorial.
 */
using UnityEngine;
using System;

public class TimeLeftUpdater : MonoBehaviour 
{
    string timeLeftText;
    TimeSpan timeLeft;
    public UILabel timerLabel;

    void Start()
    {
        if (timerLabel == null)
        {
            //find the timer label
            timerLabel = GetComponent<UILabel>();
        }
    }

    void OnEnable()
    {
        if (timerLabel)
        {
            // This default stays when there is no campaign data.
            timerLabel.text = "2:00";
            CampaignBattleData data = NGNetworkManager.instance._matchType != MatchType.CampaignMatch || CampaignItem.m_SelectedItem == null ? null : CampaignItem.m_SelectedItem.m_Data;
            if (data != null)
            {
                timeLeft = TimeSpan.FromSeconds(data.BattleDuration);
                // Seconds are padded to two digits; for example, 95 seconds shows "1:35".
                timerLabel.text = timeLeft.Minutes + ":" + timeLeft.Seconds.ToString("00");
            }
        }
    }
    
    void Update()
    {
        if (timerLabel == null)
        {
            return;
        }

        // The tutorial check comes first, so the label stays hidden even during a running match.
        bool isInTutorial = TutorialManager.Instance.IsInTutorial();

        if (isInTutorial)
        {
            timerLabel.enabled = false;
            return;
        }
        timerLabel.enabled = true;

        // Before the match starts, the label keeps the value set in OnEnable.
        if (MatchManager.instance != null && MatchManager.instance.matchStarted)
        {
            if (timerLabel != null)
            {
                timeLeft = TimeSpan.FromSeconds(MatchManager.instance.totalTimeLeft);
                timerLabel.text = timeLeft.Minutes + ":" + timeLeft.Seconds.ToString("00");
            }
        }
    }
}
