// Stand-in for NGUI's UIDragDropItem, UIDragDropContainer and UIDragDropRoot (see README).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Press, then OnDragStart starts the drag (OnDragDropStart), OnDrag moves it (OnDragDropMove) and
// OnDragEnd drops it on the hovered object (OnDragDropRelease, then OnDragDropEnd).
public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction { None, Horizontal, Vertical, PressAndHold }

	public static List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

	public Restriction restriction = Restriction.None;
	public bool cloneOnDrag;
	public float pressAndHoldDelay = 1f;
	public bool interactable = true;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected Collider2D mCollider2D;
	protected UIButton mButton;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected UIDragScrollView mDragScrollView;
	protected float mDragStartTime;
	protected UICamera.MouseOrTouch mTouch;
	protected bool mPressed;
	protected bool mDragging;

	static UIDragDropItem() { EngineLoop.onReset += () => draggedItems.Clear(); }

	protected virtual void Awake()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
		mCollider2D = GetComponent<Collider2D>();
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	protected virtual void OnDisable()
	{
		if (mDragging) StopDragging(UICamera.hoveredObject);
	}

	protected virtual void Update()
	{
		if (restriction == Restriction.PressAndHold && mPressed && !mDragging && Time.realtimeSinceStartup >= mDragStartTime)
			StartDragging();
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!interactable) return;
		if (isPressed)
		{
			if (mPressed) return;
			mTouch = UICamera.currentTouch;
			mDragStartTime = Time.realtimeSinceStartup + pressAndHoldDelay;
			mPressed = true;
		}
		else if (mPressed && mTouch == UICamera.currentTouch)
		{
			mPressed = false;
			mTouch = null;
		}
	}

	protected virtual void OnDragStart()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		Vector2 d = mTouch != null ? mTouch.totalDelta : Vector2.zero;
		if (restriction == Restriction.Horizontal && Mathf.Abs(d.x) < Mathf.Abs(d.y)) return;
		if (restriction == Restriction.Vertical && Mathf.Abs(d.x) > Mathf.Abs(d.y)) return;
		if (restriction == Restriction.PressAndHold) return;
		StartDragging();
	}

	// With cloneOnDrag a copy is made beside the item (told OnClone(original)) and dragged instead; it is destroyed on release.
	public virtual void StartDragging()
	{
		if (!interactable || mDragging) return;
		if (!cloneOnDrag)
		{
			mDragging = true;
			OnDragDropStart();
			return;
		}
		mPressed = false;
		GameObject clone = NGUITools.AddChild(mTrans.parent.gameObject, gameObject);
		clone.transform.localPosition = mTrans.localPosition;
		clone.transform.localRotation = mTrans.localRotation;
		clone.transform.localScale = mTrans.localScale;
		clone.SendMessage("OnClone", gameObject, SendMessageOptions.DontRequireReceiver);
		UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
		if (item == null) return;
		item.mTouch = mTouch;
		item.mPressed = true;
		item.mDragging = true;
		item.OnDragDropStart();
		// Only the touch's dragged object is switched to the clone; NGUI also makes the clone the
		// touch's pressed object.
		if (UICamera.currentTouch != null) UICamera.currentTouch.dragged = clone;
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		// The delta is added to the position unscaled, and mRoot, though looked up in
		// OnDragDropStart, is never read; NGUI scales the delta by the root's pixel size
		// adjustment before moving the item.
		OnDragDropMove(delta);
	}

	protected virtual void OnDragEnd()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		StopDragging(UICamera.hoveredObject);
	}

	public void StopDragging(GameObject go)
	{
		if (!mDragging) return;
		mDragging = false;
		draggedItems.Remove(this);
		OnDragDropRelease(go);
	}

	protected virtual void OnDragDropStart()
	{
		if (!draggedItems.Contains(this)) draggedItems.Add(this);
		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;
		else if (mCollider2D != null) mCollider2D.enabled = false;

		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;
		TweenPosition tp = GetComponent<TweenPosition>();
		if (tp != null) tp.enabled = false;
		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null) sp.enabled = false;
		NGUITools.MarkParentAsChanged(gameObject);
		Reposition();
	}

	protected virtual void OnDragDropMove(Vector2 delta) { mTrans.localPosition += (Vector3)delta; }

	// Goes into the container under surface (its reparentTarget when set), else back where it came from.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		if (cloneOnDrag)
		{
			NGUITools.Destroy(gameObject);
			OnDragDropEnd();
			return;
		}
		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;
		else if (mCollider2D != null) mCollider2D.enabled = true;

		UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
		if (container != null) mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
		else mTrans.parent = mParent;
		mParent = mTrans.parent;
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (mDragScrollView != null && NGUITools.GetActive(this)) StartCoroutine(EnableDragScrollView());
		NGUITools.MarkParentAsChanged(gameObject);
		Reposition();
		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd() { }

	void Reposition()
	{
		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}

	protected IEnumerator EnableDragScrollView()
	{
		yield return new WaitForEndOfFrame();
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}
}

public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;
}

// While enabled, dragged items are moved under this object.
public class UIDragDropRoot : MonoBehaviour
{
	public static Transform root;

	void OnEnable() { root = transform; }
	void OnDisable() { if (root == transform) root = null; }
}
