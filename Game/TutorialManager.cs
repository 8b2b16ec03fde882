/*
 * Keeps one persistent tutorial coordinator: the first instance becomes the static Instance and
 * later ones destroy themselves. TutorialUI registers itself through SetUI, and the text, tween,
 * enable and hide calls forward to it, doing nothing until it is set. StartTutorial creates the
 * current tutorial, which Update runs every frame until it reports completion; the profile is then
 * flagged and saved. The manager also keeps highlight pairs, announced to listeners through static
 * events, and a list of clicked elements that tutorial steps can query.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    private static TutorialManager _instance;

    private TutorialUI _ui;

    private ITutorial _currentTutorial;

    /// <summary>
    /// Each entry pairs a target descriptor with an optional source (null for a plain highlight);
    /// no two pairs are equal by ==.
    /// </summary>
    private List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> Highlights = new List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>>();

    /// <summary>
    /// Holds clicked descriptors with no duplicates until ClearClickedElements runs.
    /// </summary>
    private List<TutorialElementDescriptor> ClickedElements = new List<TutorialElementDescriptor>();
    /// <summary>
    /// isBlue - true if this is "blue" element 
    /// </summary>
    public static Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>, bool> onElementHighlightAdded;
    /// <summary>
    /// ClearHighlights raises this once per stored pair before emptying the list.
    /// </summary>
    public static Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> onElementHighlightRemoved;
    public enum TutorialType
    {
        NONE,
        FTUE
    }

    #region Properties
    internal static TutorialManager Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion

    private void Awake()
    {
        if (_instance)
        {
            // destroying second instance, we desire to use only one element during game session
            Destroy(gameObject);
            return;
        }

        _instance = this;
        ToolKit.DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Only the registered instance clears the static reference, so a destroyed duplicate leaves it
    /// intact.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    public void SetUI(TutorialUI ui)
    {
        _ui = ui;
    }

    /// <summary>
    /// Does nothing before SetUI; reactivates an inactive UI object before showing the text.
    /// </summary>
    public void ShowTopText(string text)
    {
        if (_ui == null)
            return;

        if (!NGUITools.GetActive(_ui.gameObject))
            NGUITools.SetActive(_ui.gameObject);

        _ui.ShowTopText(text);
    }

    public void ShowMiddleText(string text)
    {
        if (_ui == null)
            return;

        if (!NGUITools.GetActive(_ui.gameObject))
            NGUITools.SetActive(_ui.gameObject);

        _ui.ShowMiddleText(text);
    }

    public void TweenElement(TutorialUI.TutorialUIElement element)
    {
        if (_ui == null)
            return;

        _ui.TweenElement(element);
    }

    public void RemoveTween(TutorialUI.TutorialUIElement element)
    {
        if (_ui == null)
            return;

        _ui.RemoveTween(element);
    }

    public void EnableElement(TutorialUI.TutorialUIElement element)
    {
        if (_ui == null)
            return;

        _ui.EnableElement(element);
    }

    public void HideElement(TutorialUI.TutorialUIElement element)
    {
        if (_ui == null)
            return;

        _ui.HideElement(element);
    }

    /// <summary>
    /// Only FTUE creates a tutorial; NONE or any other value leaves the current one as it is.
    /// </summary>
    public void StartTutorial(TutorialType tutorialType)
    {
        switch (tutorialType)
        {
            case TutorialType.FTUE:
                AnalyticsEventSender.SendTutorialStepEvent("Tutorial loading starts", 1, 1);
                _currentTutorial = new TutorialFTUE();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Additive logic to determine which element and why (in context of which event) was clicked that must result
    /// in disappearing highlight or next tutorial step start
    /// </summary>
    public void TutorialElementClicked(TutorialElementDescriptor hl)
    {
        // A descriptor equal by == to one already stored is not added again.
        if(!IsElementClicked(ref hl))
            ClickedElements.Add(hl);
    }

    public bool IsElementClicked(ref TutorialElementDescriptor element)
    {
        for(int i = 0; i < ClickedElements.Count; ++i)
        {
            TutorialElementDescriptor clickedElement = ClickedElements[i];
            if (element == clickedElement)
                return true;
        }

        return false;
    }

    /// <summary>
    ///  Calling on next step - reseting all click events
    /// </summary>
    public void ClearClickedElements()
    {
        ClickedElements.Clear();
    }

    public void ClearHighlights()
    {
        if(onElementHighlightRemoved != null)
            for (int i = 0; i < Highlights.Count; ++i)
                onElementHighlightRemoved(Highlights[i]);
        Highlights.Clear();
    }

    /// <summary>
    /// Highlights target element with "blue" type arrow 
    /// </summary>
    public void HighlightElement(ref TutorialElementDescriptor hl, bool blue = true)
    {
        HighlightElement(hl, null, blue);
    }

    /// <summary>
    /// Returns without change when an equal to/from pair is already stored. Otherwise it stores
    /// descriptors built by the TutorialElementDescriptor constructor from the arguments and raises
    /// onElementHighlightAdded with the blue flag.
    /// </summary>
    public void HighlightElement(TutorialElementDescriptor hlTo, TutorialElementDescriptor hlFrom, bool blue = true)
    {
        if (Highlights == null)
            return;

        for (int i = 0; i < Highlights.Count; ++i)
        {
            Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight = Highlights[i];
            if (highlight.First == hlTo && highlight.Second == hlFrom)
                return;
        }

        TutorialElementDescriptor to = new TutorialElementDescriptor(hlTo);
        TutorialElementDescriptor from = hlFrom == null ? null : new TutorialElementDescriptor(hlFrom);
        Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = new Tuple<TutorialElementDescriptor, TutorialElementDescriptor>(to, from);
        Highlights.Add(tuple);

        if (onElementHighlightAdded != null)
            onElementHighlightAdded(tuple, blue);
    }

    /// <summary>
    /// Returns the first pair whose target equals the descriptor, or null if none does; the source
    /// side is not compared.
    /// </summary>
    public Tuple<TutorialElementDescriptor, TutorialElementDescriptor> ShouldHighlight(ref TutorialElementDescriptor elementDescriptor)
    {
        for (int i = 0; i < Highlights.Count; ++i)
        {
            Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight = Highlights[i];
            if (elementDescriptor == highlight.First)
                return highlight;
        }

        return null;
    }

    public bool IsInTutorial()
    {
        return _currentTutorial != null;
    }

    /// <summary>
    /// Reports completed when no tutorial is running.
    /// </summary>
    public bool IsCurrentTutorialCompleted()
    {
        if (_currentTutorial == null)
            return true;
        return _currentTutorial.IsCompleted();
    }

	/// <summary>
	/// On completion the profile flag is set and saved before _currentTutorial is cleared, so this
	/// happens once per tutorial; otherwise the tutorial runs one more frame.
	/// </summary>
	private void Update()
    {
        if(_currentTutorial == null ) 
            return;

        if (_currentTutorial.IsCompleted())
        {
            ProfileManager.m_TutorialCompleted = true;
            ProfileManager.Instance.SavePlayer();
            _currentTutorial = null;
        }
        else
            _currentTutorial.Run();
	}
}
