/*
 * Every 0.2 seconds, shows the player's team man power from MatchManager and a per-second rate of
 * 10 plus 5 for each Energy capture point that team owns. The loop starts on each OnEnable and
 * uses the object's own UILabel when none is assigned.
 */
using UnityEngine;
using System.Collections;

public class ManPowerLabel : MonoBehaviour
{
	public int m_Team;
	public UILabel	m_Label;
	public UILabel	_rateLabel;
	
	WaitForSeconds m_Wait = new WaitForSeconds(0.2f);
		
	void Start() 
	{
	}
	
	void OnEnable()
	{
		if(!m_Label)
		{
			m_Label = GetComponent<UILabel>();
		}
		
		StartCoroutine(UpdateLabel());
	}
	
	IEnumerator UpdateLabel()
	{
		while(true)
		{
			if(m_Label && Squad.playerInstance && MatchManager.instance)
			{
				m_Label.text = MatchManager.instance.GetManPower(Squad.playerInstance.team).ToString();
			}
			
			if(_rateLabel && Squad.playerInstance && MatchManager.instance)
			{
				var baseIncrease = 10;
				var team = Squad.playerInstance.team;
				
				// Example: owning two Energy points gives 10 + 5 + 5 = 20, shown as "20/sec".
				for (var i = 0; i < CapturePoint.capturePoints.Count; i++)
				{
					if (CapturePoint.capturePoints[i].GetOwner() == team &&
					    CapturePoint.capturePoints[i].type == CapturePoint.PointType.Energy)
					{
						// just use the hard coded value at the moment
						baseIncrease += 5;
					}
				}
				
				_rateLabel.text = baseIncrease + "/sec";
			}
			
			yield return m_Wait;
		}
	}
}
