/// <summary>
/// Tracks a tutorial's step and shows each step's speech bubble once. Subclasses override Run and
/// IsCompleted and call ShowSpeechBubble repeatedly; it compares the current step with the last
/// step whose text was shown, then waits for the guide-dismissed button before advancing.
/// AdvanceStep and JumpToStep change the step through TutorialManager. TutorialElementDescriptor
/// names an element kind with its highlight and click settings, and is used to query the manager;
/// its == compares only the element kind.
/// </summary>
public class BaseTutorial : ITutorial
{
    public enum SpeechResult : byte
    {
        IDLE,
        SHOW_BUBBLE,
        ADVANCE
    }

    public enum TextBox : byte
    {
        TOP,
        MIDDLE
    }

    /// <summary>
    /// Starts at -1 so that step 0 counts as not yet shown.
    /// </summary>
    private int _currentDisplayedStep = -1;
    private int _currentTutorialStep;

    protected TutorialElementDescriptor toCheckAdvancement;
    protected TutorialElementDescriptor toHighlight;
    protected TutorialElementDescriptor fromHighlight;

    public BaseTutorial()
    {
        _currentTutorialStep = 0;
        _currentDisplayedStep = -1;

        toCheckAdvancement = new TutorialElementDescriptor();
        toHighlight = new TutorialElementDescriptor();
        fromHighlight = new TutorialElementDescriptor();
    }

    public int CurrentDisplayedStep
    {
        get
        {
            return this._currentDisplayedStep;
        }
        set
        {
            this._currentDisplayedStep = value;
        }
    }

    public virtual int CurrentTutorialStep
    {
        get
        {
            return this._currentTutorialStep;
        }
        set
        {
            this._currentTutorialStep = value;
        }
    }

    public virtual void Run() { }

    public virtual bool IsCompleted() { return false; }

    /// <summary>
    /// The first call for a step shows the text and returns SHOW_BUBBLE. Later calls for that step
    /// return ADVANCE once the dismiss button is clicked, and IDLE otherwise. Example: at step 0
    /// with displayed step -1, the text is shown and displayed becomes 0. On the next call 0 &lt; 0
    /// is false, so the click is checked, and a click moves the step to 1.
    /// </summary>
    protected virtual SpeechResult ShowSpeechBubble (string text, TextBox textbox = TextBox.MIDDLE)
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            if (textbox == TextBox.MIDDLE)
            {
                TutorialManager.Instance.ShowMiddleText(text);
            }
            else if (textbox == TextBox.TOP)
            {
                TutorialManager.Instance.ShowTopText(text);
            }
            CurrentDisplayedStep = CurrentTutorialStep;
            return SpeechResult.SHOW_BUBBLE;
        }
        else
        {
            // Clear wipes values left from an earlier query before the element kind is set. The
            // descriptor is passed by ref, so the manager may change it.
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

            if (TutorialManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                AdvanceStep();
                return SpeechResult.ADVANCE;
            }
        }
        return SpeechResult.IDLE;
    }
    /// <summary>
    /// Moves the tutorial step with amount.
    /// </summary>
    /// <param name="amount">The amount diff.</param>
    protected void AdvanceStep(int amount = 1)
    {
        // Example: from step 2, AdvanceStep(-5) asks for -3, which JumpToStep clamps to 0.
        JumpToStep(_currentTutorialStep + amount);
    }
    /// <summary>
    /// Moves the tutorial step to a new location.
    /// </summary>
    /// <param name="step">The step to jump to.</param>
    protected void JumpToStep(int step)
    {
        // With no TutorialManager instance, the step is left unchanged.
        if (TutorialManager.Instance != null)
        {
            CurrentTutorialStep = UnityEngine.Mathf.Max(0, step);
            TutorialManager.Instance.ClearHighlights();
            TutorialManager.Instance.ClearClickedElements();
        }
    }
}

[System.Serializable]
public class TutorialElementDescriptor
{
    public eHLElement element;
    public eHighlightType hlType;
    public int clickAmount; // current amount of clicks
    public int requiredAmount; // required amount to click
    public UnityEngine.GameObject objectRef;
    /// <summary>
    /// The default constructor leaves this false, while Clear sets it to true.
    /// </summary>
    public bool DestroyOnDisable {
        get;
        set;
    }
    public string extraSpriteName = string.Empty;

    public TutorialElementDescriptor() { }

    /// <summary>
    /// Copies every field except extraSpriteName, which keeps its empty default. A null source
    /// gives the same result as the default constructor.
    /// </summary>
    public TutorialElementDescriptor(TutorialElementDescriptor hl)
    {
        if (hl != null)
        {
            this.element = hl.element;
            this.hlType = hl.hlType;
            this.clickAmount = hl.clickAmount;
            this.requiredAmount = hl.requiredAmount;
            this.objectRef = hl.objectRef;
            this.DestroyOnDisable = hl.DestroyOnDisable;
        }
    }

    public static bool IsNull<T>(T obj) { return UnityEngine.Object.Equals(obj, default(T)); }

    /// <summary>
    /// Equals and GetHashCode stay reference-based, unlike ==, so Equals treats two descriptors of
    /// the same element as different.
    /// </summary>
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public void Clear()
    {
        element = eHLElement.NONE;
        objectRef = null;
        DestroyOnDisable = true;
        hlType = eHighlightType.DEFAULT;
        clickAmount = 0;
        requiredAmount = 0;
    }

    /// <summary>
    /// Two descriptors are equal when they are the same object, when both are null, or when their
    /// element matches. Every other field is ignored, so descriptors with requiredAmount 1 and 3
    /// compare equal. The object casts stop the null checks from calling back into this operator.
    /// </summary>
    public static bool operator ==(TutorialElementDescriptor x, TutorialElementDescriptor y)
    {
        if (object.ReferenceEquals(x, y))
        {
            return true;
        }

        if (((object)x == null) != ((object)y == null))
        {
            return false;
        }

        bool xNull = TutorialElementDescriptor.IsNull<TutorialElementDescriptor>(x);
        bool yNull = TutorialElementDescriptor.IsNull<TutorialElementDescriptor>(y);
        if (xNull || yNull)
        {
            return (xNull == yNull);
        }

        if (x.element != y.element)
        {
            return false;
        }
        return true;
    }

    public static bool operator !=(TutorialElementDescriptor x, TutorialElementDescriptor y)
    {
        return !(x == y);
    }
}
