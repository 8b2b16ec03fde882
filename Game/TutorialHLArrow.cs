/*
 * Places a pointer for a tutorial highlight by rewriting a TweenPosition's from and to on every
 * LateUpdate. SetHighlight stores a target and an optional source object and refreshes at once.
 * Objects on the NGUI layer are located by widget centre or transform position; other objects go
 * through ToolKit.GetPositionOnScreen. With a source, the tween runs from source to target and the
 * arrow is tilted a fixed 35 degrees. Without one, the arrow points at the target from 200 units
 * back and fades when the target lies past the screen edge.
 */
using UnityEngine;

public class TutorialHLArrow : MonoBehaviour
{
    /// <summary>
    /// When set, disabling this object destroys it.
    /// </summary>
    public bool DestroyOnDisable = false;
    GameObject toHighlight;
    GameObject fromHighlight;
    public UITexture PointerObject;
    public UILabel Label;
    public eHighlightType hlType;
    public TweenPosition posTween;
    public UISprite extraSprite;

    public void SetHighlight(GameObject to, GameObject from = null)
    {
        toHighlight = to;
        fromHighlight = from;

        Refresh();
    }

    /// <summary>
    /// Does nothing without an extraSprite reference; a null or empty name hides it, any other name
    /// shows it with that sprite.
    /// </summary>
    public void SetExtraSprite(string extraSpriteName)
    {
        if (!extraSprite)
            return;

        if(string.IsNullOrEmpty(extraSpriteName) && extraSprite)
        {
            NGUITools.SetActive(extraSprite.gameObject, false);
            return;
        }

        NGUITools.SetActive(extraSprite.gameObject, true);
        extraSprite.spriteName = extraSpriteName;
    }

    /// <summary>
    /// True only when the target is on the layer named NGUI; no target gives false.
    /// </summary>
    public bool isTargetGUIElement
    {
        get
        {
            if (!toHighlight)
                return false;

            return toHighlight.layer == LayerMask.NameToLayer("NGUI");
        }
    }

    public bool isSourceGUIElement
    {
        get
        {
            if (!fromHighlight)
                return false;

            return fromHighlight.layer == LayerMask.NameToLayer("NGUI");
        }
    }

    /// <summary>
    /// Example: 3 shows "3x", while zero or a negative amount clears the label.
    /// </summary>
    public void SetClickAmount(int amount)
    {
        if (Label != null)
        {
            if (amount <= 0)
                Label.text = string.Empty;
            else
                Label.text = amount.ToString() + "x";
        }
    }

    private void OnDisable()
    {
        if (DestroyOnDisable)
            Destroy(gameObject);
    }

    /// <summary>
    /// Makes the tween use local rather than world positions.
    /// </summary>
    private void Start()
    {
        if(posTween)
            posTween.worldSpace = false;
    }

    /// <summary>
    /// Starts from the tween's current endpoints, so with no target they are written back
    /// unchanged.
    /// </summary>
    private void Refresh()
    {
        if (!posTween)
            return;

        Vector3 from = posTween.from;
        Vector3 to = posTween.to;
        // if second object is null target of the pointer is just a object 
        if (toHighlight != null)
        {
            Vector3 target;
            UIWidget targetWidget = toHighlight.GetComponent<UIWidget>();
            if (isTargetGUIElement)
            {
                if(targetWidget)
                    target = targetWidget.worldCenter;
                else
                    target = toHighlight.transform.position;
            }
            else
            {
                target = ToolKit.GetPositionOnScreen(toHighlight.transform.position);
            }

            // Depth is dropped so the pointer stays in the 2D plane.
            target.z = 0;

            if (fromHighlight != null)
            {
                Vector3 source;
                UIWidget sourceWidget = fromHighlight.GetComponent<UIWidget>();
                if (isSourceGUIElement)
                {
                    if(sourceWidget)
                        source = sourceWidget.worldCenter;
                    else
                        source = fromHighlight.transform.position;
                }
                else
                {
                    source = ToolKit.GetPositionOnScreen(fromHighlight.transform.position);
                }

                // For GUI targets both endpoints are put into the target's local space. Otherwise
                // a GUI source is converted into the current panel's local space when a panel
                // exists, and the target is used as is.
                if (isTargetGUIElement)
                {
                    from = toHighlight.transform.InverseTransformPoint(source);
                    to = toHighlight.transform.InverseTransformPoint(target);
                }
                else
                {
                    if (isSourceGUIElement && GUIManager.instance.currentPanel)
                        from = GUIManager.instance.currentPanel.transform.InverseTransformPoint(source);
                    to = target;
                }

                // The fixed 35-degree tilt is written only when the rotation differs.
                Quaternion goalRot = Quaternion.Euler(0, 0, 35);
                if (!VectorExtensions.Compare(transform.rotation, goalRot))
                    transform.rotation = goalRot;
            }
            else
            {
                float shiftY = 0f;
                float shiftX = 0f;

                //getAspect
                float aspect = (float)Screen.width / (float)Screen.height;
                
                float widthHeightCoef;

                float absTgX = target.x;
                float absTgY = target.y;

                // Non-GUI targets are clamped to ±1024 by ±768 for the tween end. The unclamped
                // values, divided by Screen.height, feed the edge test below.
                if (isTargetGUIElement == false)
                {//outside gui clamp
                    target.x = Mathf.Clamp(target.x, -1024, 1024);
                    target.y = Mathf.Clamp(target.y, -768, 768);

                    absTgX = absTgX / Screen.height;
                    absTgY = absTgY / Screen.height;
                }

                // Overshoot past the screen edge, in screen heights. On 1920×1080 the aspect is
                // about 1.78, so a target at x=2160 gives 2160/1080=2.0 and shiftX of about 0.22.
                if (absTgX > aspect)
                {
                   
                    shiftX = absTgX - aspect;
                }
                else
                    if (absTgX < -aspect)
                    {
                        
                        shiftX = absTgX + aspect;
                    }

                if (absTgY > 1)
                {
                    shiftY = absTgY - 1;
                }
                else
                    if (absTgY < -1)
                    {
                        
                        shiftY = absTgY + 1;
                    }

                to = target;

                // Only GUI targets are pulled back by the overshoot, scaled by 768.
                if (isTargetGUIElement)
                {
                    to.x -= shiftX * 768;
                    to.y -= shiftY * 768;
                }

                // If NormalizeXY reports a zero coefficient, the direction falls back to straight
                // up so the arrow still has a heading.
                Vector3 normal = to.NormalizeXY(out widthHeightCoef);
                if (widthHeightCoef == 0) { normal = Vector3.up; }

                if (isTargetGUIElement)
                {
                    from = toHighlight.transform.InverseTransformPoint(from);
                    to = toHighlight.transform.InverseTransformPoint(to);
                }

                // The tail sits 200 units back along the direction, so the tween moves toward the
                // target.
                from = to - normal * 200f;


                // Looks from the target toward the tail; zeroing x and y keeps only the z part of
                // the rotation.
                Quaternion rot = Quaternion.LookRotation(from - to, Vector3.forward);
                rot.x = 0;
                rot.y = 0;
                transform.rotation = rot;

                if (PointerObject)
                {
                    float deltaDimension = Mathf.Abs(shiftY) + Mathf.Abs(shiftX);

                    // Alpha drops by 0.2 per unit of total overshoot, but not below 0.5. A shift
                    // of 1 gives 0.8; a shift of 3 would give 0.4 and is raised to 0.5.
                    if (deltaDimension > 0)
                    {
                        float kAlpha = 1f - deltaDimension / 5f;
                        if (kAlpha < 0.5f) { kAlpha = 0.5f; }
                        PointerObject.alpha = kAlpha;
                    }
                    else
                    {
                        if (PointerObject.alpha < 1)
                        {
                            PointerObject.alpha = 1;
                        }
                    }
                }
            }

            //inverting sprite
            if (PointerObject)
            {
                float rotationZ = transform.rotation.eulerAngles.z;
                Vector3 plusOrMinus = PointerObject.cachedTransform.localScale;

                // Mirrors the sprite by rotation: z of 180 degrees or more uses scale x 1, and
                // below that -1.
                if (rotationZ >= 180f)
                {
                    plusOrMinus.x = 1;
                }
                else
                {
                    plusOrMinus.x = -1;
                }

                if (!VectorExtensions.Compare(PointerObject.cachedTransform.localScale, plusOrMinus))
                    PointerObject.cachedTransform.localScale = plusOrMinus;
            }
        }

        // Keeps the label text upright whatever the arrow's rotation.
        if (Label != null && !VectorExtensions.Compare(Label.cachedTransform.rotation, Quaternion.identity))
            Label.cachedTransform.rotation = Quaternion.identity;

        if (posTween != null)
        {
            posTween.from = from;
            posTween.to = to;
        }
    }

    /// <summary>
    /// Recomputes every frame so the pointer follows moving targets, then makes sure the pointer
    /// and its tween are active.
    /// </summary>
    private void LateUpdate()
    {
        Refresh();

        if (PointerObject)
        {
            if (!NGUITools.GetActive(PointerObject))
                NGUITools.SetActive(PointerObject.gameObject, true);

            if (posTween != null && !posTween.enabled)
                posTween.enabled = true;
        }
    }
}
