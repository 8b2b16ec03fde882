/*
 * Every 0.2 seconds, shows one team's points, name and progress bar while a match is starting or
 * running. The inspector team index is read relative to the local player: on the first running
 * match seen, indices 0 and 1 swap when the player's squad is on a team above 0. That way a widget
 * set to 0 shows the player's team.
 */
using UnityEngine;
using System.Collections;

public class TeamPointsLabel : MonoBehaviour
{
    public int m_Team;
    /// <summary>
    /// Captured in Start so the swap can be undone in a later match.
    /// </summary>
    int m_OriginalTeam;
    public UILabel m_Label;
    public UIProgressBar m_Bar;

    public UILabel m_PlayerNameLabel;

    /// <summary>
    /// One cached wait object is reused for every poll.
    /// </summary>
    WaitForSeconds m_Wait = new WaitForSeconds(0.2f);


    void Start()
    {
        m_OriginalTeam = m_Team;
    }

    void OnEnable()
    {
        if (!m_Label)
        {
            m_Label = GetComponent<UILabel>();
        }
        if (!m_Bar)
        {
            // Falls back to a progress bar on the parent object.
            m_Bar = transform.parent.GetComponent<UIProgressBar>();
        }
        // A new polling loop starts on every enable.
        StartCoroutine(UpdateLabel());
    }

    IEnumerator UpdateLabel()
    {
        // needInit starts set, and is set again whenever no match is running, so team sides are
        // checked at the first running match seen, also when enabled mid-match.
        bool needInit = true;
        float poang = 0;
        int pointsToReach = 0;
        while (true)
        {
            if (MatchManager.instance != null && (MatchManager.instance.matchStarted || MatchManager.instance.matchStarting))
            {
                if (needInit && Squad.playerInstance != null)
                {
                    if (Squad.playerInstance.team > 0 && m_OriginalTeam == m_Team)
                    {
                        // For example, with the player on team 1, a widget set to 0 switches to
                        // show team 1.
                        m_Team = (m_Team == 0 ? 1 : 0);
                    }
                    else if (Squad.playerInstance.team == 0 && m_OriginalTeam != m_Team)
                    {
                        // With the player back on team 0, the swap is undone.
                        m_Team = m_OriginalTeam;
                    }
                    needInit = false;
                }
                // The bar divides current points by the team's initial points; for example, 300 of
                // 1000 gives 0.3. Any nonzero team index uses team 1's initial points.
                pointsToReach = (m_Team != 0 ? MatchManager.instance.m_InitialTeam1Points : MatchManager.instance.m_InitialTeam0Points);
                poang = MatchManager.instance.GetTeamPoints(m_Team);
                if (m_Label)
                {
                    m_Label.text = MatchManager.instance.GetTeamPoints(m_Team).ToString();
                }
                if (m_Bar)
                {
                    m_Bar.value = poang / pointsToReach;
                }
                if (m_PlayerNameLabel)
                {
                    m_PlayerNameLabel.text = MatchManager.instance.GetTeamName(m_Team);              
                }
            }
            else
            {
                needInit = true;
            }
            yield return m_Wait;
        }
    }
}
