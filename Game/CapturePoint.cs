/*
 * Runs a networked capture point whose progress and owner are decided on the server and synced to
 * clients. Trigger callbacks keep, for each team, the character colliders standing inside. Update
 * drops dead or destroyed entries and, every half second, advances progress only while a single
 * team is present. When the total reaches 1, it sets the owner and tells MatchManager. A coroutine
 * then pays out for the owning team every second, and OnGUI draws a percentage label while a
 * capture is partly done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class CapturePoint : NGNetworkBehaviour {
	/// <summary>
	/// One team's presence on the point. Each tuple pairs a collider with the progress it has
	/// built, and the team's progress is the sum.
	/// </summary>
	public class CaptureStat {
		public int team;
		public List<Tuple<Collider, float>> captureAmount = new List<Tuple<Collider, float>>();

		public CaptureStat(int _team) {
			team = _team;
		}
		public bool isCaptured {
			get {
				return amountCaptured >= 1f;
			}
		}
		public float amountCaptured {
			get {
				float total = 0f;
				for(int i = 0; i < captureAmount.Count; i++) {
					var ca = captureAmount[i];
					total += ca.Second;
				}
				return total;
			}
		}
	}

	[SyncVar]
	private int m_OwnerTeam = -1;
	public PointType type;
	[TooltipAttribute("Capture point radius")]
	public float radius = 6f;
	[HideInInspector][SyncVar]
	public float totalCaptureAmount = 0f;

	private List<CaptureStat> capturers = new List<CaptureStat>();
	private WaitForSeconds m_Wait = new WaitForSeconds( 1.0f );
	/// <summary>
	/// Collects unscaled frame time so that progress advances in fixed 0.5 s ticks.
	/// </summary>
	private float accumulation = 0f;
	
	/// <summary>
	/// Added in Awake and removed in OnDestroy, so it holds every point that has woken and not been
	/// destroyed.
	/// </summary>
	public static List<CapturePoint> capturePoints = new List<CapturePoint>();
	
	void Awake() {
		capturePoints.Add(this);
	}
	
	void OnEnable() {
		StartCoroutine(UpdatePointGain());
	}

	void OnDestroy() {
		capturePoints.Remove(this);
	}

	internal int GetOwner() {
		return m_OwnerTeam;
	}

	internal bool IsMine(int team) {
		return team == m_OwnerTeam;
	}

	[ServerCallback]
	void OnTriggerEnter(Collider other) {
		if (!NetworkServer.active) { return; }

		if (!isServer) { return; }

		if (other.gameObject.layer != LayerMask.NameToLayer("Character")) {
			return;
		}

		Character ch = other.GetComponent<Character>();
		// Members of the owning team are ignored, so they neither add progress nor block a
		// capture.
		if(m_OwnerTeam >= 0 && ch.team == m_OwnerTeam) return;

		// find team
		CaptureStat cs = null;
		for(int i = 0; i < capturers.Count; i++) {
			var c = capturers[i];
			if(c != null && c.team == ch.team) {
				cs = c;
				break;
			}
		}

		// team not found, create new one
		if(cs == null) {
			cs = new CaptureStat(ch.team);
			capturers.Add(cs);
		}

		// find collider in team
		bool exists = false;
		for(int j = 0; j < cs.captureAmount.Count; j++) {
			var capTime = cs.captureAmount[j];
			if(capTime.First == other) {
				exists = true;
				break;
			}
		}
		// add collider if not found in team
		if(!exists) {
			// A new collider starts at zero progress. A repeated enter for the same collider
			// changes nothing.
			cs.captureAmount.Add(Tuple.New(other, 0f));
		}

	}
	
	[ServerCallback]
	void OnTriggerExit(Collider other) {
		if (!NetworkServer.active) { return; }

		if (!isServer) { return; }

		if (other.gameObject.layer != LayerMask.NameToLayer("Character")) {
			return;
		}

		// Removing a collider drops the progress it built. The team entry goes once it has no
		// colliders left, so leaving resets that share.
		Character ch = other.GetComponent<Character>();

		for(int i = 0; i < capturers.Count; i++) {
			var cs = capturers[i];
			if(cs != null && cs.team == ch.team) {
				// find collider in team
				for(int j = 0; j < cs.captureAmount.Count; j++) {
					var capTime = cs.captureAmount[j];
					if(capTime.First == other) {
						cs.captureAmount.RemoveAt(j);
						break;
					}
				}

				// remove team if no captureamounts
				if(cs.captureAmount.Count <= 0) {
					capturers.RemoveAt(i);
				}
				break;
			}
		}
	}
	
	[ServerCallback]
	void Update() {

		if (!NetworkServer.active) { return; }

		if (!isServer) { return; }

		CaptureStat cs;
		// The loops run backwards so that RemoveAt does not skip the next element. Entries with a
		// destroyed collider or a dead character are dropped, and a dead character's collider is
		// also disabled.
		for(int i = capturers.Count - 1; i >= 0; i--) {
			cs = capturers[i];
			if(cs.team == -1) {
				capturers.RemoveAt(i);
				continue;
			}
			for(int j = cs.captureAmount.Count - 1; j >= 0; j--) {
				Tuple<Collider, float> capTime = cs.captureAmount[j];
				if(capTime.First == null) {
					cs.captureAmount.RemoveAt(j);
					continue;
				}
				Character ch = capTime.First.GetComponent<Character>();
				if(ch) {
					if(!ch.isAlive) {
						cs.captureAmount.RemoveAt(j);
						capTime.First.enabled = false;
						continue;
					}
				}
			}
			if(cs.captureAmount.Count == 0) {
				capturers.RemoveAt(i);
			}
		}


		float deltaTime = Time.unscaledDeltaTime;
		accumulation += deltaTime;

		// sync bandwith optimize
		if(accumulation >= 0.5f) {
			accumulation -= 0.5f;

			totalCaptureAmount = 0f;
			for(int i = 0; i < capturers.Count; i++) {
				CaptureStat c = capturers[i];
				// Progress grows only while exactly one team is present; a second team freezes it
				// without losing it. Each collider gains 0.06666667 per tick, doubled in the
				// tutorial. One character needs 15 ticks (7.5 s) and two need 8 ticks (4 s). The
				// inner loop stops once this tick's added total reaches 1.
				if(capturers.Count == 1) {
					float maxCapAmount = 0f;
					float capAmount = 0.06666667f;
					if(TutorialManager.Instance.IsInTutorial()) {
						capAmount *= 2;
					}
					for(int j = 0; j < c.captureAmount.Count; j++) {
						Tuple<Collider, float> ctime = c.captureAmount[j];
						ctime.Second += capAmount;
						maxCapAmount += capAmount;
						if(maxCapAmount >= 1f) break;
					}
				}

				// Max keeps the highest progress of the teams checked so far, and Min caps it at
				// 1.
				totalCaptureAmount = Mathf.Min(1f, Mathf.Max(totalCaptureAmount, c.amountCaptured));

				if(totalCaptureAmount >= 1f) {
					MatchManager.instance.PointCaptured(this, c.team);

					m_OwnerTeam = c.team;
					capturers.Clear();
					// Returns straight after the capture, so the remaining teams are not processed
					// this step; the capturers list is cleared, so the capture is reported once.
					return;
				}
			}
		}
	}
	
	IEnumerator UpdatePointGain() {
		yield return null;

		if(transform.position != Vector3.zero) {
			// After one frame, the type is set from position: a point away from the world origin
			// becomes Energy, and one at the origin becomes Flag. This overrides the inspector
			// value.
			type = PointType.Energy;
		}
		else {
			type = PointType.Flag;
		}

		while(true) {
			// Every second, an owned Energy point gives its owner 3 manpower (1 in the tutorial).
			// A Flag point removes 2 points from another team: owner 0 penalises team 1, and any
			// other owner penalises team 0.
			var manPowerGain = TutorialManager.Instance.IsInTutorial() ? 1 : 3;
			// update man power
			if(isServer && MatchManager.instance && MatchManager.instance.matchStarted && m_OwnerTeam >= 0) {
				if(type == PointType.Energy) {
					MatchManager.instance.AddManPower(m_OwnerTeam, manPowerGain);
				}
				else if(type == PointType.Flag) {
					MatchManager.instance.RemoveTeamPoints(m_OwnerTeam == 0 ? 1 : 0, 2);
				}
			}
			yield return m_Wait;
		}
	}

	void OnGUI() {
		// The label shows only while progress is strictly between 0 and 1 and the point is on
		// screen in front of the camera.
		if( totalCaptureAmount == 0f && m_OwnerTeam == -1 ) return;
		if(Camera.main == null || cachedTransform == null) return;

		Vector3 p = Camera.main.WorldToViewportPoint(cachedTransform.position);
		if(p.z < 0 || p.x < 0 || p.x > 1 || p.y < 0 || p.y > 1) return;

		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		if(totalCaptureAmount < 1f && totalCaptureAmount > 0f) {
			sb.Append("Captured ")
				.AppendNumber(Mathf.CeilToInt(totalCaptureAmount * 100), false, false)
					.Append("%");
		} else {
			return;
		}
		var label = sb.ToString ();
		// scaling 
		var origWidth = 375f;
		var origHeight = 667f;
		float rx = Screen.width / origWidth;
		float ry = Screen.height / origHeight;

		var scl = new Vector3(rx, ry, 1);
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scl);

		Vector2 size = GUI.skin.label.CalcSize(new GUIContent(label));
		var w = size.x + 10f;
		var h = size.y;
		Vector2 pos = Camera.main.WorldToScreenPoint(cachedTransform.position);
		Rect r = new Rect( pos.x / rx - size.x * 0.5f, origHeight - pos.y/ry, w, h);
		GUI.Box( r, GUIContent.none );
		r.x += 5;
		GUI.Label( r, label );
	}
	
	public enum PointType
	{
		None, Flag, Energy
	}
}
