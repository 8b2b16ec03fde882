/*
 * Runs the squad screen: every enable rebuilds the battle-deck slots from each unit's
 * BattleDeckPosition, then fills a paged grid with cards for the remaining units. The grid orders
 * cards with SortCards, which ranks each card by its position among addedUnits, leaving out cards
 * that sit in slots or are being dragged. Moving a card into or out of the grid refreshes the
 * pages straight away. A grid reposition only sets a flag, which LateUpdate turns into one page
 * recount. Page navigation clamps or wraps the index and keeps the next/previous buttons and
 * bullets in step, and onUnitUpdated re-initialises the card for the changed unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CharacterModule;
using PlayerUnitsModule;
using UnityEngine;

public class SquadSelectionScreen : MonoBehaviour, ISelectPageTarget
{
	public static SquadSelectionScreen instance;

	public bool PageDragDisabled = true;

	public bool infoPanelVisible = false;

	public bool dragging = false;
	public static bool scrolling = false;

	[Header("Page")]
	public UIGrid pageGrid;
	public UIScrollView pageScroll;
	public PageBullets pageBullets;
	public GameObject pagePrefab;

	public GameObject cardPrefab;

	public UIDragDropContainer dragTarget;

	public GameObject nextButton;
	public GameObject previousButton;
	
	[Header("Apply")]
	public GameObject applyButton;
	
	[Header("Window")]
	public GameObject selectionWindow;

	private int currentPageIndex = 0;
	private int pageCount = 0;
	
	public int columns = 4;
	public int rows = 3;

	private bool mRefreshPageCount = false;

	List<string> addedUnits = new List<string>();

	private void Awake()
	{
		// A second screen destroys itself and leaves the first one registered.
		if (instance)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			PlayerUnitsManager.onUnitUpdated -= RefreshCard;
		}
	}

	void Start ()
	{
		PlayerUnitsManager.onUnitUpdated += RefreshCard;
		if (pageGrid)
		{
			pageGrid.onCustomSort = SortCards;
			pageGrid.sorting = UIGrid.Sorting.Custom;
			// Repositions only flag a recount, so several of them in one frame produce a single
			// recount in LateUpdate.
			pageGrid.onReposition += RefreshPageCountDelayed;
		}

		if(pageScroll) {
		}
	}
	
	void OnEnable()
	{
		Init();
	}

	void RefreshCard(string unitID)
	{
	
		// this == null catches a destroyed component whose handler is still subscribed.
		if (this == null || string.IsNullOrEmpty(unitID)) {
			return;
		}
		
		if (GUIManager.instance == null || GUIManager.instance.squadSelectionPanel == null || !GUIManager.instance.squadSelectionPanel.activeSelf) {
			return;
		}
		
		// Only the first card with the matching ID is re-initialised.
		for (int i = 0, length = UnitDragItem.allInstances.Count; i < length; ++i)
		{
			UnitDragItem card_info = UnitDragItem.allInstances[i];
			if (card_info == null || card_info.unitID != unitID) {
				continue;
			}

			card_info.Init(unitID);
			break;
		}
	}
	
	[Obfuscation(Feature = "renaming")]
	public void SelectPage(int pageIndex)
	{
		// Clamps into range, for example pageCount 3 and pageIndex 5 give 2. With pageCount 0 any
		// index becomes 0.
		if (pageIndex >= pageCount)
		{
			pageIndex = Mathf.Max(0, pageCount - 1);
		}
		else if (pageIndex < 0)
		{
			pageIndex = 0;
		}

		if (pageScroll && pageScroll.centerOnChild)
		{
			var children = pageGrid.GetChildList();
			if (children.Count > 0)
			{
				// The first child of the page is centred, for example page 2 with 12 per page
				// gives child 24.
				int childIndex = Mathf.CeilToInt(pageIndex * pageScroll.centerOnChild.maxPerPage);
				Transform child = children[childIndex];
				pageScroll.centerOnChild.CenterOn(child);
			}
		}

		currentPageIndex = pageIndex;
		
		RefreshPageButtons();
	}

	[Obfuscation(Feature = "renaming")]
	public void SelectNextPage()
	{
		if (pageCount < 1)
		{
			return;
		}

		// Going forward from the last page wraps to the first.
		int newPageIndex = currentPageIndex + 1;
		if (newPageIndex >= pageCount)
		{
			newPageIndex = 0;
		}

		SelectPage(newPageIndex);
	}

	[Obfuscation(Feature = "renaming")]
	public void SelectPreviousPage()
	{
		if (pageCount < 1)
		{
			return;
		}

		// Going back from the first page wraps to the last.
		int newPageIndex = currentPageIndex - 1;
		if (newPageIndex < 0)
		{
			newPageIndex = pageCount - 1;
		}

		SelectPage(newPageIndex);
	}


	public int maxPerPage
	{
		// With the defaults this is 4 × 3 = 12 cards per page.
		get { return columns * rows; }
	}

	void PageSelected(GameObject pageObject)
	{
		if (pageScroll == null) {
			return;
		}

		if (pageGrid == null) {
			return;
		}

		if (pageScroll.centerOnChild)
		{
			var children = pageGrid.GetChildList();
			for (int i = 0; i < children.Count; ++i)
			{
				Transform child = children[i];
				GameObject go = child.gameObject;

				if (pageScroll.centerOnChild.centeredObject != go)
				{
					continue;
				}

				// Converts the centred child's index into a page, for example child 24 with 12 per
				// page gives page 2.
				currentPageIndex = Mathf.CeilToInt(i / (float)maxPerPage);
				break;
			}
		}
        
		if (pageCount == 0)
		{
			RefreshPageCount();
		}

		if (pageBullets)
		{
			pageBullets.SetPage(currentPageIndex);
		}

		RefreshPageButtons();
	}

	void RefreshPageButtons()
	{
		// Previous is shown only past the first page and next only before the last, so with
		// pageCount 0 or 1 both are hidden.
		NGUITools.SetActive(previousButton, (currentPageIndex > 0));
		NGUITools.SetActive(nextButton, (currentPageIndex < pageCount - 1));
	}
	
	void Init() {
        // The deck is filled first, so that when the grid sorts, GetCardIndex already skips the
        // slotted units.
        InitBattleDeck();
        InitPage();
	}

	/// <summary>
	/// While the pages scroll, dragging is disabled on every card. It is turned back on when the
	/// drag finishes or a page gets centred.
	/// </summary>
	void OnPageDragStart() {
		if (pageScroll == null) { return; }

		scrolling = true;

		for (int i = 0, length = UnitDragItem.allInstances.Count; i < length; ++i)
		{
			UnitDragItem card = UnitDragItem.allInstances[i];
			card.EnableDrag(false);
		}
	}
	void PageDragEnd(GameObject o)
	{
		OnPageDragEnd();
	}
	void OnPageDragEnd()
	{
		if (pageScroll == null) { return; }

		scrolling = false;

		for (int i = 0, length = UnitDragItem.allInstances.Count; i < length; ++i)
		{
			UnitDragItem card = UnitDragItem.allInstances[i];
			card.EnableDrag(true);
		}
	}

	public void InitPage()
	{
		if (pageGrid == null) { return; }
		if (pageScroll == null) { return; }
		
		pageScroll.ResetPosition();
		
		NGUITools.SetActive(selectionWindow, true);

		// Removing before adding keeps exactly one subscription, even though InitPage runs on
		// every enable.
		pageScroll.onDragStarted = Delegate.Remove(pageScroll.onDragStarted, new UIScrollView.OnDragNotification(OnPageDragStart)) as UIScrollView.OnDragNotification;
		pageScroll.onDragStarted = Delegate.Combine(pageScroll.onDragStarted, new UIScrollView.OnDragNotification(OnPageDragStart)) as UIScrollView.OnDragNotification;
		pageScroll.onDragFinished = Delegate.Remove(pageScroll.onDragFinished, new UIScrollView.OnDragNotification(OnPageDragEnd)) as UIScrollView.OnDragNotification;
		pageScroll.onDragFinished = Delegate.Combine(pageScroll.onDragFinished, new UIScrollView.OnDragNotification(OnPageDragEnd)) as UIScrollView.OnDragNotification;

		if (pageScroll.centerOnChild)
		{
			pageScroll.centerOnChild.onCenter -= PageSelected;
			pageScroll.centerOnChild.onCenter += PageSelected;
			pageScroll.centerOnChild.onCenter -= PageDragEnd;
			pageScroll.centerOnChild.onCenter += PageDragEnd;
		}
		
		Transform parent = pageGrid.transform;
		
		if(pageScroll.centerOnChild) {
			pageScroll.centerOnChild.maxPerPage = maxPerPage;
			// The centring helper is told each page holds maxPerPage children in a single row.
			pageScroll.centerOnChild.rowCount = 1;
		}
		
		addedUnits.Clear();
		
		//run thru player cards to make initial list
		for(int i = 0;i < PlayerUnitsManager._playerunits.Count; i++) {
			PlayerUnit card = PlayerUnitsManager._playerunits[i];
			
			if(!addedUnits.Contains(card.Id)) {
				
				var cStats = CharacterManager.GetCharacterStats(card.Type, card.Rank, card.Level);
				if(cStats == null) { continue; }
			
				addedUnits.Add(card.Id);
			}
		}
		
		int addedCount = addedUnits.Count;
		
		// -1 makes the recount below differ even from an empty grid, so the bullets are set again.
		pageCount = -1;

		//Clear out the current tab before adding items
		for (int index = parent.childCount - 1; index >= 0; --index)
		{
			// Detaching first matters because Destroy is deferred to the end of the frame, and the
			// old cards would otherwise still count as grid children during the reposition below.
			Transform child = parent.GetChild(index);
			child.parent = null;
			Destroy(child.gameObject);
		}
		
		int itemCount = 0;

		for (int index = 0, length = addedUnits.Count; index < length; index++)
		{
			string ID = addedUnits[index];
			
			var card = PlayerUnitsManager.GetPlayerUnit(ID);
			
			// Units with a deck position are not put in the grid, because InitBattleDeck has
			// already placed them in slots.
			if(card == null || card.BattleDeckPosition > -1) { continue; }
			
			itemCount++;

			GameObject go = Instantiate(cardPrefab);
			
			Transform t = go.transform;
			
			t.parent = parent;
			
			t.ResetLocal();
			
			// The zero-padded name follows the index, for example 7 becomes "0007".
			go.name = index.ToString("0000");
			
			UnitDragItem card_info = go.GetComponent<UnitDragItem>();
			if (card_info)
			{
				card_info.originalParent = parent;
				card_info.Init(ID);
				card_info.interactable = true;
				
				// The handler refreshes the pages whenever this card enters or leaves the grid.
				card_info.onParentChanged = ItemParentChanged;
			}
		}
		
		if (dragTarget)
		{
			// Cards dropped on the drag target go back under the grid.
			dragTarget.reparentTarget = parent;
		}


		if (pageGrid && rows > 1)
		{
			int normalRow = maxPerPage / rows;
			int normalPages = Mathf.FloorToInt(pageGrid.transform.childCount / (float)maxPerPage);
			// Each line of the grid holds `rows` cards (3 by default), and with one row the limit
			// is 0.
			pageGrid.maxPerLine = rows;
		}
		else
		{
			pageGrid.maxPerLine = 0;
		}

		pageGrid.RepositionInstant();
		
		pageGrid.repositionNow = true;

		pageScroll.ResetPosition();

		// The page count is recomputed before SelectPage, so the saved page index is clamped
		// against the new count.
		RefreshPageCount();
		RefreshPageButtons();

		SelectPage(currentPageIndex);
		
		if (PageDragDisabled)
		{
			// While page dragging is disabled, every drag-scroll component under this screen is
			// turned off, leaving the buttons and SelectPage as the only way to change page.
			UIDragScrollView[] drags = GetComponentsInChildren<UIDragScrollView>();
			foreach (UIDragScrollView drag in drags)
			{
				if (drag)
				{
					drag.enabled = false;
				}
			}
		}
	}

	void ItemParentChanged(Transform oldParent, Transform newParent, UnitDragItem cardInfo = null)
	{
		if (this == null) return;
		if (pageGrid == null) return;
		
		// Moves from one slot to another leave the grid untouched and cause no refresh.
		if (oldParent == pageGrid.transform || newParent == pageGrid.transform)
		{
			RefreshPages();
		}
	}

	public void RefreshPages()
	{
		if (!pageGrid) return;

		if (pageGrid && rows > 1)
		{
			pageGrid.maxPerLine = rows;
		}
		else
		{
			pageGrid.maxPerLine = 0;
		}

		pageGrid.Reposition();
		
		RefreshPageCount();
		RefreshPageButtons();
	}
	
	void LateUpdate()
	{
		if (mRefreshPageCount)
		{
			// Clearing the flag first means a request made during the recount waits for the next
			// frame.
			mRefreshPageCount = false;
			RefreshPageCount();
			RefreshPageButtons();
		}
	}

	public void RefreshPageCountDelayed()
	{
		if (this == null) return;

		// No recount is requested while the squad panel is hidden, but if there is no GUIManager
		// the flag is still set.
		if (GUIManager.instance && !GUIManager.instance.squadSelectionPanel.activeSelf)
		{
			return;
		}

		mRefreshPageCount = true;
	}

	public void RefreshPageCount()
	{
		if (!pageGrid) { return; }

		int oldPageCount = pageCount;
		var children = pageGrid.GetChildList();
		int childCount = children.Count;

		// For example, 25 cards at 12 per page give ceil(2.08) = 3 pages, and 0 cards give 0
		// pages.
		pageCount = Mathf.CeilToInt(childCount / (float)maxPerPage);

		if (oldPageCount != pageCount)
		{
			// If the current page no longer exists, the last page is selected. When the count is
			// 0, SelectPage turns -1 into 0.
			if (currentPageIndex >= pageCount)
			{
				SelectPage(pageCount - 1);
			}

			if (pageBullets)
			{
				pageBullets.InitBullets(pageCount, currentPageIndex);
			}
		}
	}

	private void InitBattleDeck()
	{
		// Without a slots container the deck is not rebuilt, but InitPage still fills the grid.
		if(SelectionSlots.instance == null) { return; }
		
		Transform parent = pageGrid ? pageGrid.transform : null;

		if (SelectionSlots.instance != null)
		{
			SelectionSlots.instance.ClearAllSlots();
		}

		// Runs backwards, so when two units claim the same position, the one later in the list
		// takes the slot. Units whose position has no slot, or whose slot is already taken, are
		// passed to UpdateBattleDeck as the old unit with a null new unit.
		for(int i = PlayerUnitsManager._playerunits.Count - 1; i >= 0; i--) {
			if(PlayerUnitsManager._playerunits[i] == null || PlayerUnitsManager._playerunits[i].BattleDeckPosition == -1) { continue; }
			int selectedIndex = PlayerUnitsManager._playerunits[i].BattleDeckPosition;
			SelectionSlot slot = SelectionSlots.instance.GetSlotAt(selectedIndex);
			if (slot == null) {
				PlayerUnitsManager.UpdateBattleDeck(null, PlayerUnitsManager._playerunits[i], selectedIndex);
				continue;
			}
			
			if (!string.IsNullOrEmpty(slot.unitID)) {
				PlayerUnitsManager.UpdateBattleDeck(null, PlayerUnitsManager._playerunits[i], selectedIndex);
				continue;
			}
			
			GameObject go = Instantiate(cardPrefab);

			Transform t = go.transform;

			t.parent = slot.reparentTarget ? slot.reparentTarget : slot.transform;

			t.ResetLocal();

			go.name = "9999";

			if (string.IsNullOrEmpty(slot.unitID))
			{
				// init true records the unit without writing the deck back.
				slot.SetSlot(PlayerUnitsManager._playerunits[i].Id, true);
			}

			UnitDragItem card_info = go.GetComponent<UnitDragItem>();
			if (card_info)
			{
				card_info.Init(PlayerUnitsManager._playerunits[i].Id);
				card_info.interactable = true;
				card_info.cardSlot = slot;
				// The card's home parent is the grid, so a card dragged out of a slot can go back
				// to the pages.
				card_info.originalParent = parent;
				card_info.onParentChanged = ItemParentChanged;
				card_info.FixDepth();
			}
		}
	}

	public void ApplyBattleDeck()
	{
		GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
	}

	public void OnInfoShown(bool visible)
	{
		if (this == null || gameObject == null || !gameObject.activeSelf) { return; }

	}


	//called by cards on drag start or end, so the screen can sense when dragging is occuring
	public void IsDragging(bool dragging)
	{
		// Writes to the registered instance, which may not be this component.
		instance.dragging = dragging;
	}

	public int SortCards(Transform a, Transform b)
	{
		// An inactive object sorts before an active one, and if both are inactive the result is
		// -1.
		if(!NGUITools.GetActive(a.gameObject)) { return -1; }
		if(!NGUITools.GetActive(b.gameObject)) { return 1; }
		
		UnitDragItem card_a = a.GetComponent<UnitDragItem>();
		UnitDragItem card_b = b.GetComponent<UnitDragItem>();

		if(card_a == null || card_b == null) { return 1; }

		return SortCards(card_a.unitID, card_b.unitID);
	}
	/// <summary>
	/// Ranks by page first, then by column inside the page, then by overall index. With 4 columns
	/// and 3 rows, index 5 is on page 0 in column 1, and index 13 is on page 1 in column 1. An
	/// unknown ID gives index -1, which is page -1, so it sorts before page 0.
	/// </summary>
	public int SortCards(string a, string b)
	{
		int com_a = GetCardIndex(a);
		int com_b = GetCardIndex(b);

		#region Page sorting

		//Calculate which page the item is in
		int page_a = GetPageIndex(com_a);
		int page_b = GetPageIndex(com_b);

		//Sort by last page position
		if (page_a != page_b)
		{
			return page_a.CompareTo(page_b);
		}
		#endregion

		#region Column Sorting
		//Calculate the column the item is in
		int col_a = GetColumnIndex(com_a);
		int col_b = GetColumnIndex(com_b);

		//Sort by last column position
		if (col_a != col_b)
		{
			return col_a.CompareTo(col_b);
		}

		#endregion

		//Sort by common position
		return com_a.CompareTo(com_b);
	}

	/// <summary>
	/// Counts only the units still shown in the grid, leaving out those sitting in slots or being
	/// dragged. It returns -1 if there is no grid or the ID is not found.
	/// </summary>
	public int GetCardIndex(string ID)
	{
		if (pageGrid == null) { return -1; }

		int added = 0;
		for (int i = 0; i < addedUnits.Count; ++i)
		{
			string cardID = addedUnits[i];

			if(SelectionSlots.instance && SelectionSlots.instance.HasCard(cardID)) {
				continue;
			}

			if(UnitDragItem.currentDragged && UnitDragItem.currentDragged.unitID == cardID) {
				continue;
			}

			if (addedUnits[i] == ID)
			{
				return added;
			}
			added++;
		}

		return -1;
	}

	public int GetPageIndex(int itemIndex)
	{
		return Mathf.FloorToInt(itemIndex / (float)maxPerPage);
	}

	public int GetColumnIndex(int itemIndex)
	{
		if (maxPerPage == 0) { return 999; }

		int pageIndex = GetPageIndex(itemIndex);

		// local is the position inside the page, for example 13 − 1 × 12 = 1.
		int local = itemIndex - pageIndex * maxPerPage;

		return Mathf.FloorToInt(local % columns);
	}
}
