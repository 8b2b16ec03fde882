using UnityEngine;

/// <summary>
/// One row of the leaderboard: shows the board's entry at its index, and nothing for a missing
/// entry or a placeholder.
/// </summary>
public class LeaderboardItem : MonoBehaviour
{
	public int m_Index;
	public UILabel m_PositionLabel;
	public UILabel m_NameLabel;
	public UILabel m_ScoreLabel;

	Leaderboard m_Leaderboard;

	void OnEnable()
	{
		m_Leaderboard = GetComponentInParent<Leaderboard>();
		Leaderboard.OnLeaderboardUpdated += Refresh;

		if (m_Leaderboard.IsInitialized())
		{
			Refresh();
		}
	}

	void OnDisable()
	{
		Leaderboard.OnLeaderboardUpdated -= Refresh;
	}

	void Refresh()
	{
		LeaderboardPlayer player = m_Leaderboard.GetLeaderboardPlayerAt(m_Index);
		bool show = player != null && player.position != -1;

		NGUITools.SetActive(m_PositionLabel.gameObject, show);
		NGUITools.SetActive(m_NameLabel.gameObject, show);
		NGUITools.SetActive(m_ScoreLabel.gameObject, show);

		if (show)
		{
			m_PositionLabel.text = player.position.ToString();
			m_NameLabel.text = player.name;
			m_ScoreLabel.text = player.score.ToString();
		}
	}
}
