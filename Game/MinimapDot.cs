using UnityEngine;

public class MinimapDot : NGBehaviour
{
	const float playAreaSizeX = 25f;
	const float playAreaSizeY = 25f;

	const float mapAreaSizeX = 115f;
	const float mapAreaSizeY = 115f;
	
	public UISprite sprite;
	public UISprite playerSprite;
	
	[System.NonSerialized]
	public Character target;
	
	void LateUpdate()
	{
		if(target)
		{
			if (sprite)
			{
				// Hides the dot while its unit's object is inactive and shows it again when the
				// unit returns.
				if(!target.cachedGameObject.activeSelf)
				{
					if (NGUITools.GetActive(sprite.cachedGameObject))
					{
						NGUITools.SetActive(sprite.cachedGameObject, false);
					}
					return;
				}
				
				if (!NGUITools.GetActive(sprite.cachedGameObject))
				{
					NGUITools.SetActive(sprite.cachedGameObject, true);
				}
			}
			
			// World x and z are clamped to ±25, scaled to -1..1, then to ±115 map units; world x
			// 12.5, z -25 gives dot (57.5, -115, 0).
			Vector3 v = target.cachedTransform.position;
			
			v.x = Mathf.Clamp(v.x, -playAreaSizeX, playAreaSizeX);
			v.z = Mathf.Clamp(v.z, -playAreaSizeY, playAreaSizeY);
			
			// Convert local pos to normalized pos
			v.x = v.x / playAreaSizeX; 
			v.z = v.z / playAreaSizeY;
			
			// Assign v to the 2d pos
			v.y = v.z;
			v.z = 0.0f;
			
			// Now multiply by the UI scale for the map
			v.x *= mapAreaSizeX;
			v.y *= mapAreaSizeY;

			// now set local pos to the dot
			cachedTransform.localPosition = v;
		}
	}
}
