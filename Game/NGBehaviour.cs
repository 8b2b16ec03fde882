using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The transform and GameObject are fetched once on first access, and later reads return the stored
/// reference.
/// </summary>
public class NGBehaviour : MonoBehaviour
{
	// this bit of code is just for cleaning up code line. it basically allows us to not expire the actual .transform call
	Transform mTrans;
	GameObject mGO;
	public new Transform cachedTransform { get { if (mTrans == null) mTrans = base.transform; return mTrans; } }
	public new GameObject cachedGameObject { get { if (mGO == null) mGO = base.gameObject; return mGO; } }
}

/// <summary>
/// Same caching for networked behaviours.
/// </summary>
public class NGNetworkBehaviour : NetworkBehaviour
{
	// this bit of code is just for cleaning up code line. it basically allows us to not expire the actual .transform call
	Transform mTrans;
	GameObject mGO;
	public new Transform cachedTransform { get { if (mTrans == null) mTrans = base.transform; return mTrans; } }
	public new GameObject cachedGameObject { get { if (mGO == null) mGO = base.gameObject; return mGO; } }
}
