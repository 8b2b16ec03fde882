/*
 * On click, sets the widget's object active or inactive from the show flag, so the same component
 * can either open or close.
 */
using UnityEngine;

public class ShowWidget : MonoBehaviour
{
    public UIWidget widget;
    public bool show = true;

    void OnClick()
    {
        if (widget)
        {
            NGUITools.SetActive(widget.cachedGameObject, show);
        }
    }
}
