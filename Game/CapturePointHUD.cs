/*
 * Colors a HUD sprite with the team color of the capture point it overlays. Once a match has
 * started, a coroutine finds the point whose ground position is nearest to where the sprite
 * projects into the world. It then polls that point's owner every half second and recolors only
 * when the owner changes. Disabling stops the coroutine and resets the colors to white.
 */
using UnityEngine;
using System.Collections;

public class CapturePointHUD : MonoBehaviour {

	UISprite m_Sprite = null;
	UISprite m_TopStarSprite = null; //In case flag capture point
	
	CapturePoint m_Point = null;
	/// <summary>
	/// Reset to this value on disable so that the owner's color is applied again after re-enabling.
	/// </summary>
	int team = -2;
	WaitForSeconds m_Wait = new WaitForSeconds( 0.5f );
	
	void Start () {
	}
	
	void OnEnable() {
		StartCoroutine( UpdateStatus() );
	}
	
	void OnDisable() {
		StopAllCoroutines();
		if( m_Sprite ) {
			m_Sprite.color = Color.white;
		}
		if( m_TopStarSprite ) {
			m_TopStarSprite.color = Color.white;
		}
		m_Sprite = null;
		m_Point = null;
		team = -2;
	}
	
	IEnumerator UpdateStatus () {
		
		while( !MatchManager.instance || !MatchManager.instance.matchStarted ) {
			yield return m_Wait;
		}
		
		yield return m_Wait;
		
		if( !m_Sprite ) {
			m_Sprite = GetComponent<UISprite>();
		}

		while( !UICamera.currentCamera ) {
			yield return null;
		}

		if( !m_Point ) {
			m_Point = LocatePoint();
		}
		
		if (m_Point && m_Point.type == CapturePoint.PointType.Flag) {
			GameObject topStar = GameObject.Find("TopStarSprite");
			if (topStar != null)
				m_TopStarSprite = topStar.GetComponent<UISprite>();
		}
		
		
		while( MatchManager.instance != null && MatchManager.instance.matchStarted ) {
			if( m_Point ) {
				int _team = m_Point.GetOwner();
				if( _team != team ) {
					team = _team;
					if( m_Sprite ) {
					    m_Sprite.color = MatchManager.GetTeamColor(team);
						if (m_Point.type == CapturePoint.PointType.Flag) {
							if (m_TopStarSprite != null)
								m_TopStarSprite.color = MatchManager.GetTeamColor(team);
						}
					}
				}
			}
			yield return m_Wait;
		}
	}
	
	CapturePoint LocatePoint() {
		
		CapturePoint _point = null;
		
		if( UICamera.currentCamera == null || Camera.main == null )
			return null;
		
		// The sprite's UI screen position is cast from the main camera onto the y = 0 plane, and
		// the capture point nearest that hit by ToolKit.Distance2D wins. If the ray misses the
		// plane or no point is closer than 99999, null is returned and polling never recolors.
		Vector3 _screenPos = UICamera.currentCamera.WorldToScreenPoint( transform.position );
		Vector3 _hitPoint = Vector3.zero;
	
        Plane _plane = new Plane(Vector3.up, Vector3.zero);
        Ray _ray = Camera.main.ScreenPointToRay(_screenPos);	
		float _rayDistance;
		
        if (_plane.Raycast(_ray, out _rayDistance)) {
			_hitPoint = _ray.GetPoint(_rayDistance);
			float _distance = 99999f;
			
			for( int i=0; i<CapturePoint.capturePoints.Count; i++ ) {
				CapturePoint _potention = CapturePoint.capturePoints[i];
				if( _potention == null 
				 || _potention.cachedTransform == null
				) {
					continue;
				}
				float _potentionDist = ToolKit.Distance2D( _hitPoint, _potention.cachedTransform.position );
				if( _potentionDist < _distance ) {
					_point = _potention;
					_distance = _potentionDist;
				}
			}
		}
		
		return _point;
	}
}
