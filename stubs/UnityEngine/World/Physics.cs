// Stand-in for UnityEngine.Physics, RaycastHit and Collision (see README).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_Collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	public class Collision
	{
		internal Collision(Collider other, Vector3 relativeVelocity) { collider = other; this.relativeVelocity = relativeVelocity; }
		public Collider collider { get; private set; }
		public Vector3 relativeVelocity { get; private set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Pairs of colliders that overlapped at the last step, with whether the pair is a trigger pair.
		static Dictionary<(Collider, Collider), bool> s_Touching = new Dictionary<(Collider, Collider), bool>();

		static Physics() { EngineLoop.onReset += () => s_Touching.Clear(); }

		static List<Collider> ActiveColliders()
		{
			var list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
			return list;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (Collider c in ActiveColliders()) {
				RaycastHit h;
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.Raycast(ray, out h, maxDistance)) continue;
				if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
			}
			return found;
		}

		// Called by EngineLoop.Step once a frame after the FixedUpdate messages.
		internal static void SimulateStep(float dt)
		{
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) {
				if (rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
				if (rb.useGravity) rb.velocity += gravity * dt;
				rb.transform.position += rb.velocity * dt;
			}

			List<Collider> cols = ActiveColliders();
			var bounds = new Bounds[cols.Count];
			for (int i = 0; i < cols.Count; i++) bounds[i] = cols[i].bounds;

			var now = new Dictionary<(Collider, Collider), bool>();
			var entered = new List<(Collider, Collider, bool)>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Collider a = cols[i], b = cols[j];
					if (a.gameObject == b.gameObject || !bounds[i].Intersects(bounds[j])) continue;
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (ra != null && ra == rb) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					// A trigger pair passes here even when neither collider has a Rigidbody,
					// unlike Unity, which sends trigger messages only when at least one of the two
					// has one.
					if (!trigger && !(ra != null && !ra.isKinematic) && !(rb != null && !rb.isKinematic)) continue;
					var key = (a, b);
					if (!s_Touching.ContainsKey(key) && !s_Touching.ContainsKey((b, a))) entered.Add((a, b, trigger));
					else if (s_Touching.ContainsKey((b, a))) key = (b, a);
					now[key] = trigger;
				}
			}

			var previous = s_Touching;
			s_Touching = now;
			foreach (var pair in previous) {
				Collider a = pair.Key.Item1, b = pair.Key.Item2;
				if (now.ContainsKey(pair.Key) || !pair.Value) continue;
				if (a == null || b == null || !a.enabled || !b.enabled || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
				a.gameObject.SendMessage("OnTriggerExit", b, SendMessageOptions.DontRequireReceiver);
				if (a != null && b != null) b.gameObject.SendMessage("OnTriggerExit", a, SendMessageOptions.DontRequireReceiver);
			}
			foreach (var (a, b, trigger) in entered) {
				if (a == null || b == null) continue;
				if (trigger) {
					a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
					if (a != null && b != null) b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
				} else {
					Vector3 va = a.attachedRigidbody != null ? a.attachedRigidbody.velocity : Vector3.zero;
					Vector3 vb = b.attachedRigidbody != null ? b.attachedRigidbody.velocity : Vector3.zero;
					a.gameObject.SendMessage("OnCollisionEnter", new Collision(b, va - vb), SendMessageOptions.DontRequireReceiver);
					if (a != null && b != null) b.gameObject.SendMessage("OnCollisionEnter", new Collision(a, vb - va), SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
