// Stand-in for ParticleSystem, Animator and Animation: they keep state and draw nothing (see README).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool playOnAwake = true;
		bool m_Playing;
		int m_Emitted;

		void Awake() { if (playOnAwake) m_Playing = true; }

		public void Play() { m_Playing = true; }
		public void Emit(int count) { m_Emitted += count; }
	}

	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		// States are not written (no controller), so no state carries a tag.
		public bool IsTag(string tag) { return false; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
		string m_State;

		public void SetInteger(string name, int value) { m_Params[name] = value; }
		public void SetTrigger(string name) { m_Params[name] = true; }
		/// <summary>
		/// The layer argument is ignored, and parameters set above never move the state on, unlike
		/// Unity, where a controller runs per layer and reacts to them.
		/// </summary>
		public void Play(string stateName, int layer = -1) { m_State = stateName; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_Name = m_State }; }

		// Inverse kinematics only poses the drawn model: nothing to keep.
		public void SetLookAtWeight(float weight) { }
		public void SetLookAtPosition(Vector3 lookAtPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		string m_Playing;

		public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }

		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }
		public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); if (m_Playing == clipName) m_Playing = null; }
		public bool Play(string animation) { if (this[animation] == null) return false; m_Playing = animation; return true; }
		/// <summary>
		/// The clip switches at once with no blending, unlike Unity, which fades the weights over a
		/// default time of about 0.3 seconds.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void Stop() { m_Playing = null; }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States).GetEnumerator(); }
	}
}
