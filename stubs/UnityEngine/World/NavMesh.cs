// Stand-in for NavMeshAgent, NavMeshPath and NavMeshObstacle: paths are straight lines (see README).
namespace UnityEngine
{
	public class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];
		public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
	}

	public class NavMeshObstacle : Behaviour
	{
		public Vector3 center;
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float stoppingDistance;
		public float radius = 0.5f;
		public float height = 2f;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public bool isStopped;
		Vector3 m_Destination;
		Vector3 m_Velocity;
		bool m_HasPath;

		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		/// <summary>
		/// This stub always accepts the target and walks a straight line to it, unlike Unity, which
		/// searches the baked NavMesh and returns false when no path can be found.
		/// </summary>
		public bool SetDestination(Vector3 target)
		{
			m_Destination = target;
			m_HasPath = true;
			return true;
		}

		public void ResetPath() { m_HasPath = false; m_Velocity = Vector3.zero; }

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			ResetPath();
			return true;
		}

		void Update()
		{
			m_Velocity = Vector3.zero;
			if (!m_HasPath || isStopped) return;
			Vector3 pos = transform.position;
			Vector3 toTarget = m_Destination - pos;
			float dist = toTarget.magnitude;
			if (dist <= stoppingDistance || dist < 1e-4f) {
				if (dist < 1e-4f) m_HasPath = false;
				return;
			}
			float dt = Time.deltaTime;
			float step = Mathf.Min(speed * dt, dist - stoppingDistance);
			Vector3 dir = toTarget / dist;
			m_Velocity = dir * speed;
			if (updatePosition) transform.position = pos + dir * step;
			if (step >= dist) m_HasPath = false;
			Vector3 flat = new Vector3(dir.x, 0f, dir.z);
			if (updateRotation && flat.sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
		}
	}
}
