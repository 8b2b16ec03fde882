/*
 * Keeps the contents of one battle-deck drop slot: the unit ID it holds, the cached PlayerUnit and
 * its index in the parent SelectionSlots array. Awake works out the collider, widget, drop target,
 * parent and index. SetSlot and RemoveFromSlot report the change to
 * PlayerUnitsManager.UpdateBattleDeck, while ClearSlot only resets local state and destroys the
 * card objects under cardRootObj. The collider is disabled while the slot holds a unit and enabled
 * again when it is cleared.
 */
using PlayerUnitsModule;
using UnityEngine;

public class SelectionSlot : UIDragDropContainer
{	
	public UILabel _text;
	
	public UIWidget widget;
	public UISprite background;
	public BoxCollider cachedCollider;
	public Transform cardRootObj;
	public SelectionSlots parentSlot;
	
	internal bool selected;
	
	public string unitID { get; private set; }
	
	private int slotIndex;
	
	private PlayerUnit currentPlayer;
	
	private int widgetDepth;
	
	/// <summary>
	/// With init true the slot only records the unit and does not write the deck back. An empty ID
	/// still overwrites unitID but leaves the collider alone. The method always returns true.
	/// </summary>
	public bool SetSlot(string newUnitID, bool init = false)
	{
		PlayerUnit playerUnit = null;
		
		if(!string.IsNullOrEmpty(newUnitID)) {
			playerUnit = PlayerUnitsManager.GetPlayerUnit(newUnitID);
			if (playerUnit != null && !init) {
				// Passes the new unit, the previous occupant (null if the slot was empty) and this
				// slot's index.
				PlayerUnitsManager.UpdateBattleDeck(playerUnit, currentPlayer, slotIndex);
			}
		}
		
		unitID = newUnitID;
		currentPlayer = playerUnit;
		
		if (cachedCollider != null && !string.IsNullOrEmpty(newUnitID))
		{
			cachedCollider.enabled = false;
		}

		return true;
	}
	
	public void RemoveFromSlot()
	{
		if(!string.IsNullOrEmpty(unitID)) {
			// The cached unit is looked up again by ID if it is not held.
			if(currentPlayer == null) {
				currentPlayer = PlayerUnitsManager.GetPlayerUnit(unitID);
			}
			if(currentPlayer != null) {
				PlayerUnitsManager.UpdateBattleDeck (null, currentPlayer, slotIndex);
			}
		}
		
		ClearSlot ();
	}

	public void ClearSlot()
	{
		unitID = string.Empty;
		currentPlayer = null;

		if (cardRootObj != null)
		{
			UnitDragItem[] unitCards = cardRootObj.GetComponentsInChildren<UnitDragItem>();
			// Runs backwards over a snapshot array, so destroying entries does not disturb the
			// loop.
			for (int index = unitCards.Length - 1; index >= 0; --index)
			{
				if (unitCards[index] != null && unitCards[index].gameObject != null)
					GameObject.Destroy(unitCards[index].gameObject);
			}
		}

		if (cachedCollider != null)
			cachedCollider.enabled = true;
	}
	
	void Awake()
	{
		if (cachedCollider == null) {
			cachedCollider = GetComponent<BoxCollider>();
			if (cachedCollider != null) {
				cachedCollider.enabled = true;
			}
		}
		
		if (widget == null) {
			widget = GetComponent<UIWidget>();
		}
		
		if (widget) {
			widgetDepth = widget.depth;
		}
		
		// reparentTarget decides where dropped cards are placed: a child named "Card" if there is
		// one, otherwise the slot itself.
		if(reparentTarget == null) { reparentTarget = transform.FindChild("Card"); }
		
		if(reparentTarget == null) { reparentTarget = transform; }
		
		if(parentSlot == null) {
			parentSlot = NGUITools.FindInParents<SelectionSlots>(transform);
		}
		
		if(parentSlot != null) {
			// slotIndex is this slot's position in the parent's array. It stays 0 if the slot is
			// not found, and the last match wins if it appears twice.
			for(int i = 0; i < parentSlot.slots.Length; ++i) {
				if(parentSlot.slots[i] == this) {
					slotIndex = i;
				}
			}
		}

		unitID = string.Empty;
	}
}
