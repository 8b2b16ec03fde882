/*
 * Draws a rank as a row of star sprites. The first starCount sprites get the enabled sprite and
 * alpha, and the rest get the disabled look. The star at the one-based position greenIndex is
 * tinted green.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitStars : MonoBehaviour
{
    public List<UISprite> starSprites;
    public string starEnabledSprite = "Star_Gold";
    public float starEnabledAlpha = 255f;
    public string starDisabledSprite = "Star";
    public float starDisabledAlpha = 0.18f;

    internal void SetStars(int starCount, int greenIndex = 7)
    {
        if (starSprites == null || starSprites.Count == 0)
        {
            return;
        }

        int maxStars = Mathf.Min(starCount, starSprites.Count);

        for (int i = 0; i < starSprites.Count; i++)
        {
            if (starSprites[i] == null)
                continue;

            if (i < starCount)
            {
                // greenIndex is one-based, so SetStars(3, 3) tints the third star. With the
                // default of 7, a star turns green only if the list holds at least seven sprites
                // and starCount reaches seven.
                if (i == (greenIndex - 1))
                {
                    starSprites[i].color = Color.green;           
                }
                else
                {
                    starSprites[i].color = Color.white;
                }

                starSprites[i].spriteName = starEnabledSprite;
                starSprites[i].alpha = starEnabledAlpha;
            }
            else
            {
                starSprites[i].color = Color.white;
                starSprites[i].spriteName = starDisabledSprite;
                starSprites[i].alpha = starDisabledAlpha;
            }
        }
    }
}
