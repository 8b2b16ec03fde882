/*
 * Extension helpers for NGUI: laying out a grid without smooth animation, and swapping a sprite's
 * image while keeping the new image's native proportions.
 */
using UnityEngine;

public static class NGUIExtensions{

	public static void RepositionInstant(this UIGrid grid) {
		// Smoothing is restored afterwards, so later repositions keep the grid's own setting.
		var animateSmoothly = grid.animateSmoothly;
		grid.animateSmoothly = false;
		grid.Reposition();
		grid.animateSmoothly = animateSmoothly;
	}

	public static void SetSpriteKeepProportins(this UISprite sprite, string spriteName)
	{
		int w = sprite.width;
		int h = sprite.height;
		sprite.spriteName = spriteName;
		sprite.keepAspectRatio = UISprite.AspectRatioSource.Free;
		sprite.MakePixelPerfect();
		
		// The longer side keeps its old length and the aspect lock derives the other: a 100x100
		// sprite given an image twice as wide as tall stays 100 wide.
		if(sprite.aspectRatio > 1)
		{
			sprite.keepAspectRatio = UISprite.AspectRatioSource.BasedOnWidth;
			sprite.width = w;
		}
		else
		{
			sprite.keepAspectRatio = UISprite.AspectRatioSource.BasedOnHeight;
			sprite.height = h;
		}
	}

	public static void SetSpriteKeepProportins(this UISprite sprite, string spriteName, int maxWidth, int maxHeight)
	{   sprite.spriteName = spriteName;
		sprite.keepAspectRatio = UISprite.AspectRatioSource.Free;
		sprite.MakePixelPerfect();
		
		if(sprite.aspectRatio > 1)
		{
			sprite.keepAspectRatio = UISprite.AspectRatioSource.BasedOnWidth;
			sprite.width = maxWidth;
		}
		else
		{
			sprite.keepAspectRatio = UISprite.AspectRatioSource.BasedOnHeight;
			sprite.height = maxHeight;
		}
	}
}
