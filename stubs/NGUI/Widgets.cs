// Stand-in for NGUI's UIRect, UIWidget, UILabel, UISprite, UITexture, UIAtlas, UISpriteData and UIRoot (see README).
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }
	public abstract float alpha { get; set; }
}

// Visual state only: size, depth, colour and pivot are kept, nothing is drawn.
public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int depth;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	int mWidth = 100, mHeight = 100;

	public override float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

	public int width
	{
		get { return mWidth; }
		// Any value is stored, even zero or negative, and with BasedOnHeight the width still
		// changes; NGUI clamps to the widget's minimum width and leaves the width to follow the
		// height in that mode.
		set
		{
			mWidth = value;
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(value / aspectRatio);
			else if (keepAspectRatio == AspectRatioSource.Free && mHeight != 0) aspectRatio = mWidth / (float)mHeight;
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = value;
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(value * aspectRatio);
			else if (keepAspectRatio == AspectRatioSource.Free && mHeight != 0) aspectRatio = mWidth / (float)mHeight;
		}
	}

	// Local rectangle: left, bottom, right, top.
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 p = NGUITools.PivotOffset(pivot);
			float x0 = -p.x * mWidth, y0 = -p.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public Vector3 worldCenter
	{
		get
		{
			Vector4 d = drawingDimensions;
			return transform.TransformPoint(new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, 0f));
		}
	}

	/// <summary>
	/// Does nothing here; NGUI's widget version rounds the local position and resets the scale to
	/// its signs.
	/// </summary>
	public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
	string mText = "";
	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UISpriteData
{
	public string name = "Sprite";
	public int width, height;
}

public class UIAtlas : MonoBehaviour
{
	public Texture texture;
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < spriteList.Count; ++i)
			if (spriteList[i] != null && spriteList[i].name == name) return spriteList[i];
		return null;
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	float mFill = 1f;

	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
	public bool isValid { get { return GetAtlasSprite() != null; } }
	public UISpriteData GetAtlasSprite() { return atlas != null ? atlas.GetSprite(spriteName) : null; }

	// Native size of the sprite in its atlas.
	public override void MakePixelPerfect()
	{
		UISpriteData sd = GetAtlasSprite();
		if (sd == null) return;
		AspectRatioSource keep = keepAspectRatio;
		keepAspectRatio = AspectRatioSource.Free;
		width = sd.width;
		height = sd.height;
		keepAspectRatio = keep;
	}
}

public class UITexture : UIWidget
{
}

public class UIRoot : MonoBehaviour { }
