/*
 * Holds the ordered array of battle-deck slots and exposes it through a static instance, which is
 * set in Awake and cleared in OnDestroy only if it still points here. Lookups by unit ID scan the
 * array in order with plain string comparison. Because empty slots hold an empty string, an empty
 * ID matches them. RemoveCardFromSlots empties every matching slot, while GetCardFromSlots and
 * HasCard stop at the first match.
 */
using System.Collections;
using UnityEngine;
using PlayerUnitsModule;

public class SelectionSlots : UIDragDropContainer
{
	public static SelectionSlots instance;
	public SelectionSlot[] slots;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;

	}

	public void RemoveCardFromSlots(string unitID)
	{
		for (int index = 0, length = slots.Length; index < length; index++)
		{
			SelectionSlot s = slots[index];
			if (s.unitID == unitID)
			{
				// RemoveFromSlot writes the removal back to the deck before clearing, unlike
				// ClearAllSlots.
				s.RemoveFromSlot();
			}
		}
	}

	public void ClearAllSlots()
	{
		for (int index = 0, length = slots.Length; index < length; index++)
		{
			if (slots[index] != null) {
				slots[index].ClearSlot();
			}
		}
	}

	public UnitDragItem GetCardFromSlots(string unitID)
	{
		for (int index = 0, length = slots.Length; index < length; index++)
		{
			SelectionSlot s = slots[index];
			if (s.unitID == unitID)
			{
				// Searches the slot's whole hierarchy for the first card component, and returns
				// null if there is none.
				return s.GetComponentInChildren<UnitDragItem>();
			}
		}
		return null;
	}

	public bool HasCard(string unitID)
	{
		for (int index = 0, length = slots.Length; index < length; index++)
		{
			SelectionSlot s = slots[index];
			if (s.unitID == unitID)
			{
				return true;
			}
		}
		return false;
	}

	public SelectionSlot GetSlotAt(int index)
	{
		// Out-of-range indices give null instead of throwing, and InitBattleDeck relies on this to
		// drop invalid deck positions.
		if (index < 0 || index >= slots.Length)
		{
			return null;
		}
		return slots [index];
	}

	public SelectionSlot GetFirstSlot()
	{
		for (int index = 0, length = slots.Length; index < length; index++)
		{
			SelectionSlot s = slots[index];
			// Skips null or destroyed entries, using Unity's boolean conversion.
			if (!s)
				continue;
			return s;
		}
		return null;
	}

	public void ActivateCardUpgradeParticles()
	{
		StopCoroutine(ShowUpgradeParticles());
		StartCoroutine(ShowUpgradeParticles());
	}
	
	public IEnumerator ShowUpgradeParticles()
	{
		yield break;
	}
}
