using UnityEngine;

public class Obstacle : NGBehaviour
{
	public enum PointLocation { NONE, UP, DOWN, LEFT, RIGHT };
	
	[SerializeField]
	internal CoverPoint			coverPointsDown;
	[SerializeField]
	internal CoverPoint			coverPointsUp;
	[SerializeField]
	internal CoverPoint			coverPointsLeft;
	[SerializeField]
	internal CoverPoint			coverPointsRight;
	
	[SerializeField]
	internal BoxCollider		obstacleCollider;

	internal void Awake()
	{
		if (obstacleCollider == null) {
			// ok so we didn't have a box collider, we should then perform a check, and see if we can find a NavMeshObstacle, as that will give us the size and box shape
			NavMeshObstacle nmo = GetComponentInChildren<NavMeshObstacle>();
			if (nmo)
				obstacleCollider = nmo.GetComponent <BoxCollider>();
		}
	}

	// returns the closest cover point, or the farthest one when opposite is set
	internal bool TryGetCover(Vector3 worldPosition, out CoverPoint coverPoint, bool opposite = true)
	{
		coverPoint = null;
		
		if (obstacleCollider == null)
			return false; // current setting doesn't consider zero size obstacles
		
		CoverPoint closest = null;
		
		// Starting from the worst value for the chosen direction lets the first non-null cover
		// point always win. The default opposite = true picks the farthest.
		float distance = (!opposite) ? float.MaxValue : float.MinValue;
		
		// The comparison is strict, so on a tie the earlier entry in this order is kept.
		foreach (CoverPoint cp in new CoverPoint[] { coverPointsUp, coverPointsDown, coverPointsLeft, coverPointsRight }) {
			if (cp == null) continue;
			
			float dist = ToolKit.Distance2D (worldPosition, cp.cachedTransform.position);
			if (!opposite ? dist < distance : dist > distance) {
				closest = cp;
				distance = dist;
			}
		}
		
		coverPoint = closest;
		return coverPoint != null;
	}
}
