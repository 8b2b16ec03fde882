// Stand-in for NavMeshAgent, NavMesh, NavMeshPath and NavMeshObstacle: paths are straight lines (see README).
namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];
		public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.m_Corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public bool carving;
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float acceleration = 8f;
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

		public bool hasPath { get { return m_HasPath; } }
		public bool pathPending { get { return false; } }
		public bool isOnNavMesh { get { return true; } }
		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public Vector3 destination { get { return m_Destination; } set { SetDestination(value); } }
		public float remainingDistance { get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; } }

		public NavMeshPath path
		{
			get {
				var p = new NavMeshPath();
				if (m_HasPath) NavMesh.CalculatePath(transform.position, m_Destination, NavMesh.AllAreas, p);
				return p;
			}
		}

		public bool SetDestination(Vector3 target)
		{
			m_Destination = target;
			m_HasPath = true;
			return true;
		}

		public bool CalculatePath(Vector3 target, NavMeshPath path) { return NavMesh.CalculatePath(transform.position, target, NavMesh.AllAreas, path); }
		public void ResetPath() { m_HasPath = false; m_Velocity = Vector3.zero; }
		public void Stop() { isStopped = true; }
		public void Resume() { isStopped = false; }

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
