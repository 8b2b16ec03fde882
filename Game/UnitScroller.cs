/*
 * Builds a paged, horizontally scrolling list of the player's units: each page is an instance of
 * the tab grid prefab holding up to maxPerPage item prefabs, and the pages sit side by side in
 * _scrollGrid. InitScroll stores the ids to leave out and starts InitScrollView, which destroys
 * the old pages, waits a frame, instantiates pages and items, lays them out and reselects the
 * remembered page. The centre-on-child component's onCenter event feeds PageSelected, which tracks
 * currentPageIndex and the page bullets, while SelectPage centres a page by index and
 * RefreshPageCount derives the page count from the grid's children.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitScroller : MonoBehaviour, ISelectPageTarget
{
    public UIGrid _scrollGrid;
    public UIScrollView _scrollView;
    public GameObject _scrollItemPrefab;
    public GameObject _tabGridPrefab;

    public int maxPerPage = 8;
    public int maxRows = 2;

    /// <summary>
    /// Kept across rebuilds, so InitScrollView returns to the same page, clamped by SelectPage.
    /// </summary>
    protected int currentPageIndex = 0;
    protected int pageCount = 0;

    public PageBullets pageBullets;

    Coroutine initScrollCoroutine = null;
    /// <summary>
    /// Unit ids left out of the list, matched against each unit's Id by string equality.
    /// </summary>
    protected List<string> _scrollViewExclude = new List<string>();

    /// <summary>
    /// _addedUnits holds the ids placed in the list, in order; _gridChildren holds the page objects
    /// so ClearScrollView can destroy them together with the items parented under them.
    /// </summary>
    protected List<string> _addedUnits = new List<string>();
    protected List<GameObject> _gridChildren = new List<GameObject>();

    /// <summary>
    /// Starts a build only if none is running, then listens for centring so the current page stays
    /// tracked.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (initScrollCoroutine == null)
        {
            initScrollCoroutine = StartCoroutine(InitScrollView());
        }

        if (_scrollView.centerOnChild)
        {
            _scrollView.centerOnChild.onCenter += PageSelected;
        }
    }

    protected virtual void OnDisable()
    {
        if (_scrollView.centerOnChild)
        {
            _scrollView.centerOnChild.onCenter -= PageSelected;
        }

        ClearScrollView();

        // A build stopped here starts again in OnEnable.
        if (initScrollCoroutine != null)
        {
            StopCoroutine(initScrollCoroutine);
            initScrollCoroutine = null;
        }
    }

    /// <summary>
    /// Destroys tracked pages in reverse, skipping any already destroyed; Unity defers Destroy to
    /// the end of the frame, which is why InitScrollView yields once before counting grid children
    /// again.
    /// </summary>
    protected void ClearScrollView()
    {
        _addedUnits.Clear();
        for (int i = _gridChildren.Count - 1; i >= 0; i--)
        {
            if (_gridChildren[i] == null)
            {
                continue;
            }

            GameObject.Destroy(_gridChildren[i]);
        }

        _gridChildren.Clear();
    }

    /// <summary>
    /// Ignored while a build runs, so exclusions passed then are dropped; when inactive, the stored
    /// list is used by the build OnEnable starts.
    /// </summary>
    protected void InitScroll(List<string> scrollViewExclude)
    {
        if (initScrollCoroutine != null)
        {
            return;
        }

        _scrollViewExclude.Clear();
        if (scrollViewExclude != null)
        {
            // The caller's list is copied, so later changes to it do not affect the next build.
            _scrollViewExclude.AddRange(scrollViewExclude);
        }

        if (_scrollViewExclude != null)
        {
            _scrollViewExclude.TrimExcess();
        }

        if (gameObject.activeInHierarchy)
        {
            initScrollCoroutine = StartCoroutine(InitScrollView());
        }
    }

    IEnumerator InitScrollView()
    {
        ClearScrollView();

        yield return null;

        InitPage();

        bool exclude = false;
        int indexPerPage = 0;
        int pageCount = 0;

        int index = 0;

        GameObject tabObject = null;
        UIGrid tabGrid = null;

        // Walks the manager's unit list in order, skipping null entries and excluded ids.
        for(int i = 0; i < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; i++)
        {
            if(PlayerUnitsModule.PlayerUnitsManager._playerunits[i] == null)
            {
                continue;
            }
            
            if(_scrollViewExclude != null)
            {
                exclude = false;
                for(int r = 0; r < _scrollViewExclude.Count; r++)
                {
                    if(_scrollViewExclude[r] != null && _scrollViewExclude[r] == PlayerUnitsModule.PlayerUnitsManager._playerunits[i].Id)
                    {
                        exclude = true;
                        break;
                    }
                }

                if(exclude)
                {
                    continue;
                }
            }

            if (_tabGridPrefab != null)
            {
                indexPerPage++;

                // A new page starts at the first item and whenever the count passes maxPerPage:
                // with 8 per page, items 1 to 8 go on page "0001" and item 9 opens "0002" with its
                // count reset to 1.
                if (indexPerPage > maxPerPage || (indexPerPage == 1 && pageCount == 0))
                {
                    pageCount++;
                    indexPerPage = 1;

                    tabObject = Instantiate(_tabGridPrefab);
                    if (tabObject != null)
                    {
                        _gridChildren.Add(tabObject);

                        if (_scrollGrid != null)
                        {
                            tabObject.transform.parent = _scrollGrid.transform;
                        }

                        tabObject.transform.localPosition = Vector3.zero;
                        tabObject.transform.localScale = Vector3.one;

                        // Zero-padded names keep page order when names are compared as strings.
                        tabObject.name = pageCount.ToString("0000");

                        // Reposition previous page.
                        if (tabGrid != null)
                        {
                            // Each finished page is laid out when the next one starts; the last
                            // page is laid out after the loop.
                            tabGrid.RepositionInstant();
                        }

                        tabGrid = tabObject.GetComponent<UIGrid>();
                    }
                }
            }

            if (_scrollItemPrefab != null && _scrollGrid != null)
            {
                GameObject newUnitItem = GameObject.Instantiate(_scrollItemPrefab);
                if (newUnitItem != null)
                {
                    index++;
                    if (newUnitItem.transform != null)
                    {
                        if (tabObject != null)
                        {
                            newUnitItem.transform.parent = tabObject.transform;
                        }
                        else if (_scrollGrid != null)
                        {
                            newUnitItem.transform.parent = _scrollGrid.transform;
                        }

                        newUnitItem.transform.localPosition = Vector3.zero;
                        newUnitItem.transform.localScale = Vector3.one;

                        // Item numbering runs across all pages, not per page.
                        newUnitItem.name = index.ToString("0000");
                    }

                    UnitDragItem dragItem = newUnitItem.GetComponent<UnitDragItem>();
                    if (dragItem)
                    {
                        dragItem.Init(PlayerUnitsModule.PlayerUnitsManager._playerunits[i].Id);
                    }

                    _addedUnits.Add(PlayerUnitsModule.PlayerUnitsManager._playerunits[i].Id);
                }
            }
        }

        // Reposition last page.
        if (tabGrid != null)
        {
            tabGrid.RepositionInstant();
        }

        // Reposition scroll.
        if (_scrollGrid != null)
        {
            // A single very long line keeps every page in one row.
            _scrollGrid.maxPerLine = 10000; // Set very long.
            _scrollGrid.RepositionInstant();
        }

        // Clear possible offset.
        if (_scrollView != null)
        {
            _scrollView.ResetPosition();
        }

        RefreshPageCount();
        // Returns to the remembered page, clamped to the new page count.
        SelectPage(currentPageIndex);

        initScrollCoroutine = null;
    }

    /// <summary>
    /// Clamps the index into range: with 3 pages an index of 5 becomes 2, and with no pages it
    /// becomes 0; centring happens only when the grid has children.
    /// </summary>
    public void SelectPage(int pageIndex)
    {
        if (pageIndex >= pageCount)
        {
            pageIndex = Mathf.Max(0, pageCount - 1);
        }
        else if (pageIndex < 0)
        {
            pageIndex = 0;
        }

        if (_scrollView != null && _scrollView.centerOnChild && _scrollGrid != null)
        {
            List<Transform> pages = _scrollGrid.GetChildList();
            if (pages != null && pages.Count > 0)
            {
                Transform page = pages[pageIndex];
                _scrollView.centerOnChild.CenterOn(page);
            }
        }

        currentPageIndex = pageIndex;
    }

    /// <summary>
    /// Makes the centring component treat each page object as one unit, one page per view.
    /// </summary>
    protected void InitPage()
    {
        if (_scrollView == null)
        {
            return;
        }

        _scrollView.ResetPosition();

        if (_scrollView.centerOnChild)
        {
            _scrollView.centerOnChild.maxPerPage = 1;
            _scrollView.centerOnChild.rowCount = 1;
        }
    }

    /// <summary>
    /// The page count is the grid's child count; only when it changes does the current page move
    /// back into range and the bullets get rebuilt.
    /// </summary>
    public void RefreshPageCount()
    {
        if (_scrollGrid == null)
        {
            return;
        }

        int oldPageCount = pageCount;

        List<Transform> pageList = _scrollGrid.GetChildList();
        pageCount = pageList.Count;

        if (oldPageCount != pageCount)
        {
            // If page was removed, then go to previous page.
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

    /// <summary>
    /// Finds the index of the centred page among the grid's children, computes the page count if it
    /// is still 0, and moves the bullets to that page.
    /// </summary>
    protected void PageSelected(GameObject pageObject)
    {
        if (this == null || _scrollView == null || _scrollGrid == null)
        {
            return;
        }

        // Keep track of current page.
        if (_scrollView.centerOnChild)
        {
            List<Transform> pages = _scrollGrid.GetChildList();
            for (int i = 0; i < pages.Count; i++)
            {
                Transform trans = pages[i];
                if (trans != null)
                {
                    GameObject g = trans.gameObject;
                    if (g != null && _scrollView.centerOnChild.centeredObject == g)
                    {
                        currentPageIndex = i;
                        break;
                    }
                }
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
    }
}
