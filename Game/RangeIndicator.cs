/*
 * Tracks a target's screen position with a sprite sized from a range value. While shown, each
 * LateUpdate copies a target widget's world position, or projects the target plus its offset to
 * the screen. ShowBar and HideBar flip the hidden flag and set alpha to 0.6 or 0. SetRange scales
 * the range into pixel width and height.
 */
using UnityEngine;

public class RangeIndicator : NGBehaviour
{
    [System.NonSerialized]
    public Transform target;
    [System.NonSerialized]
    public UIWidget targetWidget;
    [System.NonSerialized]
    public Character targetCharacter;
    [System.NonSerialized]
    public Squad targetSquad;
    [System.NonSerialized]
    public Vector3 targetOffset;

    UISprite sprite;
    bool selected;
    /// <summary>
    /// Starts hidden, so LateUpdate moves nothing until ShowBar is called.
    /// </summary>
    bool bHidden = true;

    void Start()
    {
        sprite = GetComponent<UISprite>();

        if (targetCharacter)
        {
            UpdateBar();
        }
        else if (targetSquad)
        {
            UpdateBar();
            // Squad targets start at full alpha. UpdateBarAlpha uses 0.5 when unselected and 1.0
            // when selected.
            UpdateBarAlpha(true);
        }
    }

    void LateUpdate()
    {
        if (bHidden)
        {
            return;
        }

        if (targetWidget)
        {
            // A target widget takes priority over a target transform.
            cachedTransform.position = targetWidget.cachedTransform.position;
        }
        else if (target)
        {
            // The z of the projected point is dropped so the sprite stays on the UI plane.
            Vector3 pos = (target.position + targetOffset).GetPositionOnScreen();
            cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0);
        }

        if (targetCharacter)
        {
            UpdateBar();
        }
        else if (targetSquad)
        {
            UpdateBar();
        }
    }

    void UpdateBarAlpha(bool isSelected)
    {
        sprite.alpha = !isSelected ? 0.5f : 1.0f;
    }

    public void UpdateBar()
    {
    }

    public void ShowBar()
    {
        if (!bHidden)
            return;

        bHidden = false;

        Show(true);
    }

    void Show(bool status)
    {
        // The sprite is fetched lazily because Show, SetColor and SetRange can be called before
        // Start.
        if (!sprite)
        {
            sprite = GetComponent<UISprite>();
        }

        // A shown indicator uses 0.6 alpha, not full opacity.
        sprite.alpha = status == false ? 0f : 0.6f;
    }

    public void HideBar()
    {
        if (bHidden)
            return;

        bHidden = true;

        Show(false);
    }

    public bool IsHidden()
    {
        return bHidden;
    }

    public void SetColor(Color color)
    {
        if (!sprite)
        {
            sprite = GetComponent<UISprite>();
        }
        sprite.color = color;
    }

    public void SetRange(float range)
    {
        if (!sprite)
        {
            sprite = GetComponent<UISprite>();
        }

        if (sprite)
        {
            // Range is scaled by 22.5 pixels per unit; for example, a range of 4 gives a 90×90
            // sprite, truncated to an int.
            range *= 22.5f;
            sprite.height = (int)range;
            sprite.width = (int)range;
            return;
        }
    }
}
