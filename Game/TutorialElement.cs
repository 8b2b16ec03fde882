/*
 * Marks a scene object as a tutorial target described by a descriptor. Every instance joins a
 * static list, reports clicks to TutorialManager, and reacts to the manager's highlight added and
 * removed events. The reaction asks GUIManager to draw or remove a highlight on this object,
 * optionally linked to a relative element found by descriptor. At Start it also asks the manager
 * directly whether it should be highlighted. Event handlers are attached on enable and detached on
 * disable or destroy, with the registered flag preventing double subscription.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class TutorialElement : MonoBehaviour
{
    public TutorialElementDescriptor descriptor;

    bool higlightAdded = false;

    /// <summary>
    /// Filled in Awake and emptied in OnDestroy; the loops skip destroyed or inactive entries.
    /// </summary>
    public static List<TutorialElement> allInstances = new List<TutorialElement>();
    public static void UpdateTutorialElements()
    {
        for (int i = 0, imax = allInstances.Count; i < imax; ++i)
        {
            TutorialElement element = allInstances[i];
            if (!element)
            {
                continue;
            }
            if (element.isActiveAndEnabled == false)
            {
                continue;
            }
            if (element.descriptor == null)
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Returns the first active element whose descriptor matches by ==, which compares only the
    /// element kind, or null.
    /// </summary>
    public static TutorialElement GetElement(TutorialElementDescriptor desc)
    {
        for (int i = 0, imax = allInstances.Count; i < imax; ++i)
        {
            TutorialElement element = allInstances[i];
            if (!element)
            {
                continue;
            }
            if (element.isActiveAndEnabled == false)
            {
                continue;
            }
            if (element.descriptor == desc)
            {
                return element;
            }
        }
        return null;
    }

    void OnClick()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.TutorialElementClicked(this.descriptor);
        }
    }

    bool registered = false;

    /// <summary>
    /// Only the element matching First acts. It copies the event's highlight settings into its own
    /// descriptor and requests a highlight. When Second resolves to an active element, the
    /// highlight is linked to that element's object and extra sprite.
    /// </summary>
    void ElementHighlightAdded(Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element, bool blue)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        if (GUIManager.instance == null)
        {
            return;
        }
        TutorialElementDescriptor eToHL = element.First;
        if (eToHL != this.descriptor)
        {
            return;
        }

        this.descriptor.DestroyOnDisable = eToHL.DestroyOnDisable;
        descriptor.clickAmount = eToHL.clickAmount;
        descriptor.requiredAmount = eToHL.requiredAmount;
        descriptor.hlType = eToHL.hlType;

        // A positive requiredAmount is used; otherwise clickAmount is, so requiredAmount 0 with
        // clickAmount 3 gives 3.
        int requiredClicks = descriptor.requiredAmount <= 0 ? descriptor.clickAmount : descriptor.requiredAmount;
        TutorialElement relative = element.Second != null ? GetElement(element.Second) : null;
        if (relative)
        {
            string extraSprite = string.Empty;
            if (relative.descriptor != null)
            {
                extraSprite = relative.descriptor.extraSpriteName;
            }
            GUIManager.instance.AddTutorialHighlight(this.gameObject, relative.gameObject, descriptor.DestroyOnDisable, descriptor.hlType, requiredClicks, extraSprite);
        }
        else
        {
            GUIManager.instance.AddTutorialHighlight(this.gameObject, descriptor.DestroyOnDisable, descriptor.hlType, requiredClicks);
        }
    }

    void ElementHighlightRemoved(Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        if (GUIManager.instance == null)
        {
            return;
        }

        TutorialElementDescriptor eToHL = element.First;
        if (eToHL == this.descriptor)
        {
            // Removal is keyed by this object's instance id.
            descriptor.DestroyOnDisable = false;
            higlightAdded = false;
            GUIManager.instance.RemoveTutorialHighlight(this.gameObject.GetInstanceID());
        }
    }

    public GameObject cachedGameObject;
    void Awake()
    {
        allInstances.Add(this);
        cachedGameObject = gameObject;
    }

    /// <summary>
    /// Sets objectRef first so the manager can reach this object. The descriptor is passed by ref,
    /// so its DestroyOnDisable and hlType may change before they are used below. A non-null result
    /// means a highlight applies at start, with the same click rule and relative lookup as the
    /// event handler.
    /// </summary>
    void Start()
    {
        descriptor.objectRef = this.gameObject;

        if (TutorialManager.Instance != null)
        {
            Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlights = TutorialManager.Instance.ShouldHighlight(ref descriptor);
            if (highlights != null)
            {
                int requiredClicks = highlights.First.requiredAmount <= 0 ? highlights.First.clickAmount : highlights.First.requiredAmount;
                TutorialElement relative = highlights.Second != null ? GetElement(highlights.Second) : null;
                GameObject secondGO = (relative != null) ? relative.gameObject : null;
                string extraSprite = (relative != null && relative.descriptor != null) ? relative.descriptor.extraSpriteName : string.Empty;
                GUIManager.instance.AddTutorialHighlight(this.gameObject, secondGO, descriptor.DestroyOnDisable, descriptor.hlType, requiredClicks, extraSprite);
            }
        }
    }

    void OnDestroy()
    {
        // Removes any highlight, the list entry and the event handlers.
        if (GUIManager.instance)
            GUIManager.instance.RemoveTutorialHighlight(gameObject.GetInstanceID());

        allInstances.Remove(this);

        if (registered)
        {
            TutorialManager.onElementHighlightAdded -= ElementHighlightAdded;
            TutorialManager.onElementHighlightRemoved -= ElementHighlightRemoved;
            registered = false;
        }
    }

    void OnEnable()
    {
        // The flag keeps handlers from being added twice; OnDisable removes them, so disabled
        // elements receive no events.
        if (!registered)
        {
            TutorialManager.onElementHighlightAdded += ElementHighlightAdded;
            TutorialManager.onElementHighlightRemoved += ElementHighlightRemoved;
            registered = true;
        }
    }

    void OnDisable()
    {
        if (registered)
        {
            TutorialManager.onElementHighlightAdded -= ElementHighlightAdded;
            TutorialManager.onElementHighlightRemoved -= ElementHighlightRemoved;
            registered = false;
        }
    }
}
