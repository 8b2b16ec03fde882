/*
 * Drives one draggable unit card on the squad-selection screen, built on NGUI's UIDragDropItem.
 * Init fills the card's labels and sprites from a unit looked up by id. OnDragDropStart lifts the
 * card under the drag root. OnDragDropRelease then places it into a SelectionSlot, into another
 * drop container, or back at its home parent, and updates SelectionSlots and the squad screen's
 * dragging flag. ResetParent and FixDepth share the return-home and depth steps. The static
 * allInstances list and currentDragged field let other code reach every live card and the one
 * being dragged.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayerUnitsModule;
using CharacterModule;
using WeaponModule;

public class UnitDragItem : UIDragDropItem
{
    /// <summary>
    /// Width and height in pixels that Init forces on the unit-type sprite before it sets the
    /// image.
    /// </summary>
    public Vector2 insigniaSize = new Vector2(50,50);
    /// <summary>
    /// Optional grip point. On a touch drag its local position is subtracted, so the card hangs
    /// from this point instead of centring on the finger.
    /// </summary>
    public Transform dragPoint;

    [Header("Info data")]
    public UILabel levelLabel;
    public UISprite imageSprite;
    public UnitStars unitStars;
    public UISprite unitTypeSprite;
    public UIPlaySound dropSound;
    public UILabel fuseXPLabel;

    [Header("Level")]
    protected PlayerUnit _playerUnit;
    /// <summary>
    /// Character stats for the unit's type, rank and level, used for the fuse XP text.
    /// </summary>
    protected CharacterStat _stat;


    //for the deck sort, so we dont put card out of units hand.
    public UIWidget widget;
    /// <summary>
    /// Every card that has run Awake and not yet been destroyed; Awake and OnDestroy keep it in
    /// sync.
    /// </summary>
    public static List<UnitDragItem> allInstances = new List<UnitDragItem>();

    /// <summary>
    /// Home parent used when a card is dropped outside any container or pushed out of a slot. If
    /// unset, the parent the card had when the drag began is used.
    /// </summary>
    public Transform originalParent;
    /// <summary>
    /// Id of the shown unit, or an empty string before Init has found one.
    /// </summary>
    public string unitID
    {
        get
        {
            if (_playerUnit != null)
            {
                return _playerUnit.Id;
            }
            return string.Empty;
        }
    }

    public bool canUpgrade;


    public Transform cachedTransform { get { return mTrans; } }
    /// <summary>
    /// Card being dragged right now. It is set at drag start and cleared on release only if it
    /// still points at this card.
    /// </summary>
    public static UnitDragItem currentDragged = null;
    private TweenRotation tweenRotation;

    /// <summary>
    /// Slot the card was last dropped into, or null after a drop anywhere else. It serves as the
    /// drop surface when a drag or press is cut short.
    /// </summary>
    internal SelectionSlot cardSlot;

    protected override void Awake()
    {
        base.Awake();
        // Cards start undraggable until EnableDrag(true) is called.
        interactable = false;
        widget = GetComponent<UIWidget>();
        allInstances.Add(this);
    }

    void OnDestroy()
    {
        allInstances.Remove(this);
    }

    protected override void OnDisable()
    {
        // A card disabled mid-drag is dropped on whatever the pointer is over, so it is not left
        // parented under the drag root.
        if (mDragging)
        {
            StopDragging(UICamera.hoveredObject);
        }
    }

    public void InfoClicked()
    {
        if (GUIManager.instance == null || GUIManager.instance.unitInfoPanel == null)
        {
            return;
        }

        if (GUIManager.instance.unitInfoPanel == null)
        {
            return;
        }
        // Set before switching panels so the info panel's back button returns to squad selection.
        UnitInfoPanel.previousPanel = GUIManager.Panel.SquadSelection;
        UnitInfoPanel panel = GUIManager.instance.unitInfoPanel.GetComponent<UnitInfoPanel>();
        if (panel == null)
        {
            return;
        }

        // Loads the panel before it is shown.
        panel.Init(_playerUnit.Id);
        GUIManager.instance.ChangeTo(GUIManager.Panel.UnitInfo);
        if (SquadSelectionScreen.instance != null)
        {
            SquadSelectionScreen.instance.OnInfoShown(true);
        }
    }

    /// <summary>
    /// Changes state of drag functionality.
    /// </summary>

    public void EnableDrag(bool status)
    {
        // Ignored while dragging, so a running drag is never switched off halfway.
        if (mDragging) return;

        interactable = status;

        if (!status)
        {
            // Disabling clears the held press and touch so a pending press can't turn into a drag.
            // It then calls StopDragging with the card's slot, or null, as the surface.
            mPressed = false;
            mTouch = null;
            StopDragging(cardSlot? cardSlot.gameObject : null);
        }
    }

    /// <summary>
    /// Raised after each reparent with the previously stored parent, the new stored parent and this
    /// card.
    /// </summary>
    public System.Action<Transform, Transform, UnitDragItem> onParentChanged;

    /// <summary>
    /// Start the drag event and perform sanity checks.
    /// </summary>

    protected override void OnDragDropStart()
    {
        // No drag begins while the squad screen is scrolling.
        if (SquadSelectionScreen.scrolling)
        {
            return;
        }
        if (SquadSelectionScreen.instance)
        {
            SquadSelectionScreen.instance.IsDragging(true);
        }
        currentDragged = this;

        //create rotation tween if it doesnt exist
        if (tweenRotation == null)
        {
            // The first drag builds a 0.1 second tilt to -7 degrees around Z. Later drags replay
            // that same tween, and release plays it backwards.
            tweenRotation = TweenRotation.Begin(this.gameObject, .1f, Quaternion.Euler(0,0,-7));
            tweenRotation.quaternionLerp = true;
        }
        else
        {
            //if exist just play it
            tweenRotation.ResetToBeginning();
            tweenRotation.PlayForward();
        }

        if (!UIDragDropItem.draggedItems.Contains(this)) UIDragDropItem.draggedItems.Add(this);

        if (mDragScrollView != null) mDragScrollView.enabled = false;

        // Only the first present of button, 3D collider or 2D collider is turned off. The card
        // then stops catching the pointer, so the surface beneath it can be found as the drop
        // target; release turns the same one back on.
        if (mButton != null)
        {
            mButton.isEnabled = false;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = false;
        }
        else if (mCollider2D != null)
        {
            mCollider2D.enabled = false;
        }

        // before keeps the parent stored by the previous drag or reset; it is passed to
        // onParentChanged along with the parent being left.
        Transform before = mParent;

        mParent = cachedTransform.parent;
        // Root, grid and table are looked up from the parent being left, so that layout can close
        // the gap below.
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        if (UIDragDropRoot.root != null)
        {   
            cachedTransform.parent = UIDragDropRoot.root;
        }

        if (mTouch != null)
        {
            // Touch drags snap the card to the last pointer position. In both branches z is zeroed
            // so the card stays in the UI plane.
            cachedTransform.position = UICamera.lastWorldPosition;
            Vector3 pos = cachedTransform.localPosition;
            pos.z = 0f;
            if (dragPoint)
            {
                pos = pos - dragPoint.localPosition;
            }
            cachedTransform.localPosition = pos;
        }
        else
        {
            Vector3 pos = cachedTransform.localPosition;
            pos.z = 0f;
            cachedTransform.localPosition = pos;
        }

        // Position tweens and springs are turned off so they don't pull the card away from the
        // pointer.
        TweenPosition tp = GetComponent<TweenPosition>();
        if (tp != null) tp.enabled = false;

        SpringPosition sp = GetComponent<SpringPosition>();
        if (sp != null) sp.enabled = false;

        NGUITools.MarkParentAsChanged(gameObject);

        if (onParentChanged != null)
        {
            onParentChanged.Invoke(before, mParent, this);
        }

        // Repositioning the old grid or table closes the gap the card left.
        if (mTable != null)
        {
            mTable.repositionNow = true;
        }

        if (mGrid != null)
        {
            mGrid.repositionNow = true;
        }
    }


    /// <summary>
    /// Drop the object.
    /// </summary>

    protected override void OnDragDropRelease(GameObject surface)
    {
        // While the squad screen scrolls, release is ignored just as start is.
        if(SquadSelectionScreen.scrolling)
        {
            return;
        }
        if (SquadSelectionScreen.instance)
        {
            SquadSelectionScreen.instance.IsDragging(false);
        }
        if (currentDragged == this) currentDragged = null;

        if(dropSound != null)
        {
            dropSound.Play();
        }

        // Clone drags destroy the dragged copy; otherwise the card itself is placed.
        if (!cloneOnDrag)
        {
            if (mButton != null)
            {
                mButton.isEnabled = true;
            }
            else if (mCollider != null)
            {
                mCollider.enabled = true;
            }
            else if (mCollider2D != null)
            {
                mCollider2D.enabled = true;
            }
            // The drop target is the nearest container at or above the hit surface. A
            // SelectionSlot is a container with extra slot handling.
            UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
            SelectionSlot slot = container as SelectionSlot;

            if (container)
            {
                if (slot)
                {
                    // An occupied slot first sends its current card home and empties, so each slot
                    // holds one unit. For example, dropping unit B on a slot holding A returns A
                    // to its home parent, and then the slot takes B.
                    if (!string.IsNullOrEmpty(slot.unitID))
                    {
                        UnitDragItem item = slot.GetComponentInChildren<UnitDragItem>();
                        if (item)
                        {
                            item.ResetParent();
                        }
                        slot.RemoveFromSlot();
                    }
                    slot.SetSlot(_playerUnit.Id, false);
                }
                else if(SelectionSlots.instance)
                {
                   // Dropping on any other container takes this unit out of whichever selection
                   // slot held it.
                   SelectionSlots.instance.RemoveCardFromSlots(_playerUnit.Id);                   
                }

                // Cards go under the container's reparentTarget when one is set. Only slots also
                // snap the card to their centre.
                cachedTransform.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
                if (slot)
                {
                    cachedTransform.localPosition = Vector3.zero;
                }
            }
            else
            {
                //droped outside , set the parent back to original.
                if(originalParent)
                {
                    // Outside any container the card returns to its home parent and its unit
                    // leaves the selection slots.
                    cachedTransform.parent = originalParent;
                }
                else
                {
                    cachedTransform.parent = mParent;
                }
                if(SelectionSlots.instance)
                {
                    SelectionSlots.instance.RemoveCardFromSlots(_playerUnit.Id);
                }
            }

            // From here the new parent becomes the stored one. Its grid and table are looked up so
            // the new layout rearranges around the card.
            Transform before = mParent;

            mParent = cachedTransform.parent;
            mGrid = NGUITools.FindInParents<UIGrid>(mParent);
            mTable = NGUITools.FindInParents<UITable>(mParent);

            bool activeState = NGUITools.GetActive(this);
            // Scroll-view dragging is turned back on by a coroutine, which needs the object to be
            // active.
            if (activeState && mDragScrollView != null) StartCoroutine(EnableDragScrollView());

            NGUITools.MarkParentAsChanged(gameObject);
            // FixDepth lifts the card's widgets above the new parent so it draws on top.
            if (activeState) FixDepth();

            if (onParentChanged != null)
            {
                onParentChanged.Invoke(before, mParent, this);
            }

            if (mTable != null)
            {
                mTable.repositionNow = true;
            }

            if (mGrid != null)
            {
                mGrid.repositionNow = true;
            }

            // Records the slot, or null when the drop was not on a slot.
            this.cardSlot = slot;
        }
        else
        {
            NGUITools.Destroy(gameObject);
        }

        if(tweenRotation)
        {
            tweenRotation.PlayReverse();
        }

        // Ends the drag in the base class after all placement is done.
        OnDragDropEnd();
    }
    /// <summary>
    /// Reparents only. The stored parent, depths and layouts are not refreshed.
    /// </summary>
    public void SetParent(Transform newParent)
    {
        cachedTransform.parent = newParent;
    }

    /// <summary>
    /// Sends the card back to its home parent, as a drop outside any container does, but leaves the
    /// selection slots untouched. This happens when another card takes its slot.
    /// </summary>
    internal void ResetParent()
    {
        if (originalParent)
        {
            cachedTransform.parent = originalParent;
        }
        else
        {
            cachedTransform.parent = mParent;
        }
        Transform before = mParent;

        mParent = cachedTransform.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        bool activeState = NGUITools.GetActive(this);
        if (activeState) FixDepth();
        if (activeState && mDragScrollView != null) StartCoroutine(EnableDragScrollView());

        NGUITools.MarkParentAsChanged(gameObject);

        if (onParentChanged != null)
        {
            onParentChanged.Invoke(before, mParent, this);
        }

        if (mTable != null)
        {
            mTable.repositionNow = true;
        }

        if (mGrid != null)
        {
            mGrid.repositionNow = true;
        }

        // Also clears the squad screen's dragging flag.
        if (SquadSelectionScreen.instance)
        {
            SquadSelectionScreen.instance.IsDragging(false);
        }

    }

    /// <summary>
    /// Raises the card's widget depths to fit its current parent. Example: with a parent widget at
    /// depth 5 and the card at depth 2, the offset is max(0, 5-2)+1 = 4. Every widget under the
    /// card goes up by 4, and the card reaches depth 6.
    /// </summary>
    internal void FixDepth()
    {
        if (widget)
        {
            // Falls back to the transform's parent when no parent is stored yet.
            if (mParent == null) mParent = mTrans ? mTrans.parent : null;

            UIWidget parentWidget = NGUITools.FindInParents<UIWidget>(mParent);
            int targetDepth = 0;

            if (parentWidget)
            {
                targetDepth = parentWidget.depth;

                if (widget.depth < targetDepth)
                {
                    // Offset the depth by the difference
                    int offset = Mathf.Max(0, targetDepth - widget.depth) + 1;
                    UIWidget[] widgets = widget.GetComponentsInChildren<UIWidget>(true);

                    for (int i = 0, imax = widgets.Length; i < imax; ++i)
                    {
                        UIWidget w = widgets[i];
                        w.depth = w.depth + offset;
                    }
                }
            }

            if (mParent)
            {
                // Next, the depths under the parent are normalized and each is raised by
                // targetDepth: 5 in the example, or 0 with no parent widget.
                NGUITools.NormalizeWidgetDepths(mParent.gameObject);

                UIWidget[] widgets = mParent.GetComponentsInChildren<UIWidget>(true);

                for (int i = 0, imax = widgets.Length; i < imax; ++i)
                {
                    UIWidget w = widgets[i];
                    w.depth = w.depth + targetDepth;
                }
            }
        }
    }

    /// <summary>
    /// Sends a release through the override below, which only acts if this card holds a press.
    /// </summary>
    public void ResetPress()
    {
        OnPress(false);
    }

    protected override void OnPress(bool isPressed)
    {
        // A release by the same touch that pressed is handled here instead of in the base class.
        // The press is cleared and the drag start time is pushed to float.MaxValue so no delayed
        // drag can begin. A running drag then ends on the card's slot.
        if (!isPressed && //released
            mPressed &&  //was pressed
            mTouch == UICamera.currentTouch) //current touch
        {
            mPressed = false;
            mTouch = null;
            mDragStartTime = float.MaxValue;

            if (mDragging)
            {
                StopDragging(cardSlot ? cardSlot.gameObject : null);
            }
            return;
        }
        base.OnPress(isPressed);
    }

    protected virtual void OnClick()
    {
        // A click that ends a drag does not open the info panel.
        if (this.mDragging)
        {
            return;   
        }
        InfoClicked();
    }

    public void Init(string unitID)
    {
        // Unity's equality makes a destroyed card compare equal to null, so calls on one are
        // ignored.
        if (this == null)
        {
            return;
        }
        // The unit and its stats are looked up again unless the card already shows this very unit
        // object with its stats.
        PlayerUnit playerUnit = PlayerUnitsManager.GetPlayerUnit(unitID);
        if (this._playerUnit == null || this._playerUnit != playerUnit || this._stat == null)
        {
            this._playerUnit = playerUnit;
            if (this._playerUnit == null)
            {
                // With no unit or no stats found, the labels and sprites keep what they showed
                // before.
                return;
            }

            this._stat = CharacterManager.GetCharacterStats(this._playerUnit.Type, this._playerUnit.Rank, this._playerUnit.Level);
            if (this._stat == null)
            {
                return;
            }
        }

        if (levelLabel)
        {
            levelLabel.text = this._playerUnit.Level.ToString();
        }

        if (imageSprite)
        {
            imageSprite.spriteName = PlayerUnitsManager.GetCardSprite(this._playerUnit.Type);
        }

        if (unitTypeSprite)
        {
            // The aspect lock is freed so the fixed insignia size applies, 50 by 50 by default.
            unitTypeSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            unitTypeSprite.width = (int)this.insigniaSize.x;
            unitTypeSprite.height = (int)this.insigniaSize.y;

            unitTypeSprite.SetSpriteKeepProportins(PlayerUnitsManager.GetUnitInsigniaSprite(this._playerUnit.Type));
        }
        if (unitStars != null)
        {
            unitStars.SetStars(this._playerUnit.Rank,7);
        }
        if (fuseXPLabel != null)
        {
            // For example, FuseXP 40 shows "+40XP".
            fuseXPLabel.text = "+"+this._stat.FuseXP+"XP";
        }
    }
}
