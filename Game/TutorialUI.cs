/*
 * Shows tutorial text in a top or middle box and toggles, tweens or hides three referenced HUD
 * objects by enum key. Awake registers the component with TutorialManager.Instance, which must
 * already exist, and starts with both boxes hidden, the click collider off and the ManPower and
 * EnemyPoints tweens reset. Showing text enables the collider; a click disables it, reports
 * GUIDE_DISMISSED_BUTTON to the manager and hides both boxes.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialUI : MonoBehaviour 
{
    public GameObject TopTextBox;
    public GameObject MiddleTextBox;
    public UILabel TopLabel;
    public UILabel MiddleLabel;

    // refs to other gui objects
    [Header("Other screen references")]
    public GameObject ManPower;
    public GameObject EnemyPoints;
    public GameObject VictoryPoint;
    private Collider _collider;
    /// <summary>
    /// Maps each TutorialUIElement to its inspector reference; it is built in Awake, so the lookup
    /// methods do nothing before then.
    /// </summary>
    private Dictionary<TutorialUIElement, GameObject> _guiElements;

    public enum TutorialUIElement
    {
        ManPower,
        EnemyPoints,
        VictoryPoint
    }

    private void Awake () 
    {
		TutorialManager.Instance.SetUI(this);
        NGUITools.SetActive(TopTextBox, false);
        NGUITools.SetActive(MiddleTextBox, false);
        _collider = GetComponent<Collider>();
        _collider.enabled = false;
        _guiElements = new Dictionary<TutorialUIElement, GameObject>();
        _guiElements.Add(TutorialUIElement.ManPower, ManPower);
        _guiElements.Add(TutorialUIElement.EnemyPoints, EnemyPoints);
        _guiElements.Add(TutorialUIElement.VictoryPoint, VictoryPoint);

        RemoveTween(TutorialUIElement.EnemyPoints);
        RemoveTween(TutorialUIElement.ManPower);
    }
	
    public void TweenElement(TutorialUIElement element)
    {
        if (_guiElements == null)
            return;

        GameObject elementObject;
        if (!_guiElements.TryGetValue(element, out elementObject))
            return;

        // Only elements with a TweenScale are affected; others are left as they are.
        TweenScale tween = elementObject.GetComponent<TweenScale>();
        if (tween != null)
        {
            tween.enabled = true;
            tween.PlayForward();
        }
    }

    public void RemoveTween(TutorialUIElement element)
    {
        if (_guiElements == null)
            return;

        GameObject elementObject;
        if (!_guiElements.TryGetValue(element, out elementObject))
            return;

        TweenScale tween = elementObject.GetComponent<TweenScale>();
        if (tween != null)
        {
            // Sampling at factor 0 returns the element to the tween's start state before the tween
            // is disabled.
            tween.Sample(0, true);
            tween.enabled = false;
        }
    }

    public void EnableElement(TutorialUIElement element)
    {
        if (_guiElements == null)
            return;

        GameObject elementObject;
        if (_guiElements.TryGetValue(element, out elementObject))
            NGUITools.SetActive(elementObject, true);
    }

    public void HideElement(TutorialUIElement element)
    {
        if (_guiElements == null)
            return;

        GameObject elementObject;
        if (_guiElements.TryGetValue(element, out elementObject))
            NGUITools.SetActive(elementObject, false);
    }

    /// <summary>
    /// Only one box is shown at a time; enabling the collider lets a click on this object dismiss
    /// it.
    /// </summary>
    public void ShowTopText(string text)
    {
        NGUITools.SetActive(TopTextBox, true);
        NGUITools.SetActive(MiddleTextBox, false);
        
        TopLabel.text = text;
        _collider.enabled = true;
    }

    public void ShowMiddleText(string text) 
    {
        NGUITools.SetActive(TopTextBox, false);
        NGUITools.SetActive(MiddleTextBox, true);
        MiddleLabel.text = text;
        _collider.enabled = true;
    }

    /// <summary>
    /// The collider is turned off first, so further clicks are ignored until new text is shown.
    /// </summary>
    void OnClick()
    {
        _collider.enabled = false;
        Dismiss();
    }

    /// <summary>
    /// The dismissal is reported as a descriptor whose element is GUIDE_DISMISSED_BUTTON. The
    /// report is skipped without a manager, but both boxes are hidden either way.
    /// </summary>
    private void Dismiss(){
        TutorialElementDescriptor desc = new TutorialElementDescriptor();
        desc.element = eHLElement.GUIDE_DISMISSED_BUTTON;
        if (TutorialManager.Instance != null)
            TutorialManager.Instance.TutorialElementClicked(desc);
		NGUITools.SetActive(TopTextBox, false);
		NGUITools.SetActive(MiddleTextBox, false);
    }
}
