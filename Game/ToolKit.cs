/*
 * General game helpers: ground raycasts against a shared layer mask, nav path length, planar
 * distances and point-to-segment projection, NGUI sprite sizing, mapping world points to UI
 * positions around the screen centre, and time-span formatting. The ground mask is built once in
 * the static constructor and used by every raycast helper here. The time formatters share one
 * static StringBuilder, cleared at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;

public static class ToolKit {
	/// <summary>
	/// Starts as -1 (all layers) and is replaced by the static constructor with the three named
	/// layers.
	/// </summary>
	public static int GroundLayerMask = -1;

	static ToolKit() {
		GroundLayerMask = 1 << LayerMask.NameToLayer("Ground");
		// NameToLayer gives -1 for an undefined name; masked with 31 that sets bit 31 instead of
		// the missing layer.
		GroundLayerMask |= 1 << (LayerMask.NameToLayer("GroundDocks")  & 31);
		GroundLayerMask |= 1 << (LayerMask.NameToLayer("Navigation")  & 31);
	}

	#region Disposal

	public static void DisposeWWW(WWW www)
	{
		if (www == null) return;
		// Dispose runs on a new thread, so the caller does not wait for it and nothing waits for
		// the thread to finish.
		new Thread(new ThreadStart(delegate() { www.Dispose(); })).Start();
	}

	#endregion

	#region Math

	public static float GaussianRandom(float mu = 0, float sigma = 1) {
		float u1 = Mathf.Max(UnityEngine.Random.value, Mathf.Epsilon);
		float u2 = UnityEngine.Random.value;
		// Box-Muller transform: two uniform samples give one standard normal sample. u1 is kept
		// above 0, where Log would return negative infinity and the result be infinite.
		float randStdNormal = Mathf.Sqrt(-2.0f * Mathf.Log(u1)) * Mathf.Sin(2.0f * Mathf.PI * u2);
		// mu shifts and sigma scales the sample: with mu 10, sigma 2 and a standard sample of 1.5
		// the result is 13.
		return mu + sigma * randStdNormal;
	}

	#endregion

	#region Utilities

	public static void ClearAnimations(GameObject obj) {
	}

    /// <summary>
    /// Each active Animation found is stopped, has its clips removed, and is destroyed immediately.
    /// </summary>
    public static void ClearAllAnimations() {
        Animation[] animations = GameObject.FindObjectsOfType<Animation>();

        UnityEngine.Debug.Log("Stopping all animations, count: " + animations.Length);

        Animation animation = null;

        for (int i = 0; i < animations.Length; ++i) {
            animation = animations[i];

            animation.Stop();

            // Clips are gathered before any is removed, so the foreach over the states never runs
            // while clips are taken out.
            var animationClips = new List<AnimationClip>();

            foreach (AnimationState state in animation) {
                if (state.clip != null) {
                    animationClips.Add(state.clip);
                }
            }

            for (int c = 0; c < animationClips.Count; ++c) {
                string name = animationClips[c].name;
                // Two states sharing a clip put it in the list twice; this check skips the second
                // removal.
                if (animation.GetClip(name)) {
                    animation.RemoveClip(name);
                }
            }

            UnityEngine.Object.DestroyImmediate(animation);
        }
    }

	public static bool IsPointOnRightSide(Vector3 a, Vector3 b, Vector3 point) {
		Vector3 vectA = a - b;
		Vector3 vectB = point - b;

		// This is the y part of the cross product of a-b and point-b, so only x and z count: with
		// b at the origin, a at (0,0,1) and point at (-1,0,0) it is 1 and true; a point on the
		// line gives 0 and false.
		if (vectA.x * vectB.z - vectA.z * vectB.x > 0) return true;

		return false;
	}

	public static float GetPathLength(NavMeshPath path)
	{
		// Infinity for a missing path or one with fewer than two corners makes such paths compare
		// longer than any real one.
		if (path == null) return float.PositiveInfinity;
		
		Vector3[] corners = path.corners;
		
		if (corners == null || corners.Length < 2) return float.PositiveInfinity;
		
		float lenght = 0.0f;
		
		// Sums the straight segments between consecutive corners: (0,0,0), (3,0,0), (3,0,4) give 3
		// + 4 = 7.
		for (int i = 1, lastPos = 0; i < corners.Length; lastPos = i, i++) {
			lenght += Vector3.Distance(corners[lastPos], corners[i]);
		}
		
		return lenght;
	}

	public static bool DropToGround(ref Vector3 point, float maxDist = 100.0f, float epsilon = 0.025f) {
		RaycastHit rcInfo;
		// The ray starts maxDist above the point and has no length limit, so ground up to maxDist
		// above or at any depth below is found; on a hit only y changes, to the hit height plus
		// epsilon, and on a miss the point is left unchanged.
		Ray ray = new Ray(point + Vector3.up * maxDist, Vector3.down);
		if (Physics.Raycast(ray, out rcInfo, float.PositiveInfinity, GroundLayerMask)) {
			point.y = rcInfo.point.y + epsilon;
			return true;
		}
		return false;
	}

    /// <summary>
    /// Names and values of each enum type, filled on first use so Enum.GetNames and GetValues run
    /// once per type.
    /// </summary>
    static Dictionary<Type, Tuple<string[], Array> > enumDic = new Dictionary<Type, Tuple<string[], Array>>();

    /// <summary>
    /// Matches key against the enum's names ignoring case, so "north" finds a member named North;
    /// numeric strings are not accepted. On false, result keeps its prior value: T not an enum, a
    /// null or empty key, or no matching name.
    /// </summary>
    public static bool TryParseEnum<T>(ref T result, string key) where T : struct, IConvertible {
        Type type = typeof(T);

        if (type.IsEnum == false) {
            return false;
        }

        if (string.IsNullOrEmpty(key)) {
            return false;
        }

        Tuple<string[], Array> dictEntry;

        if (enumDic.TryGetValue(type, out dictEntry) == false) {
            dictEntry = new Tuple<string[], Array>(Enum.GetNames(type), Enum.GetValues(type));
            enumDic.Add(type, dictEntry);
        }

		for (int i = 0, f = dictEntry.First.Length; i < f; ++i) {
			if (string.Compare(key, dictEntry.First[i], ignoreCase:true) != 0) { continue; }
			// GetNames and GetValues list members in the same order, so index i of one matches
			// index i of the other; for an enum T the values array is a T[].
			result = ((T[])dictEntry.Second)[i];
            return true;
        }
        return false;
    }

	#endregion

	#region GUI functions

	public static void Clamp01(ref float value)
	{
		// A NaN value fails both comparisons and is left as is.
		if (value < 0f) value = 0f;
		else if (value > 1f) value = 1f;
	}

	/// <summary>
	/// Ignores y and skips the square root: (0,5,0) and (3,0,4) give 25, against Distance2D's 5.
	/// </summary>
	public static float SqrDistance2D(Vector3 point1, Vector3 point2)
	{
		float dx = point1.x - point2.x;
		float dz = point1.z - point2.z;
		return dx*dx + dz*dz;
	}

	public static float Distance2D(Vector3 point1, Vector3 point2)
	{
		float dx = Mathf.Abs(point1.x - point2.x);
		float dz = Mathf.Abs(point1.z - point2.z);
		return Mathf.Sqrt(dx * dx + dz * dz);
	}

	public enum ProportionScale {
		Horizontal,
		Vertical,
		Automatic,
	}

	public static void MakeProportional(UISprite image, ProportionScale scaling = ProportionScale.Automatic)
	{
		// Nothing changes for a null or invalid sprite, a missing atlas, or an atlas texture that
		// is not a Texture2D.
		if (image == null || image.isValid == false) return;

		UIAtlas atlas = image.atlas;
		if (atlas == null) return;

		Texture2D tex = atlas.texture as Texture2D;
		if (tex == null) return;

		var dimensions = image.drawingDimensions;

		// The drawn rectangle runs from x,y to z,w, so these are its width and height.
		float width = dimensions.z - dimensions.x;
		float height = dimensions.w - dimensions.y;

		float ratio = width / height;

		// Horizontal keeps height and derives width; Vertical keeps width and derives height.
		if (scaling == ProportionScale.Horizontal) {
			image.width = Mathf.RoundToInt(image.height * ratio);
			image.height = Mathf.RoundToInt(image.height);
		} else if (scaling == ProportionScale.Vertical) {
			image.width = Mathf.RoundToInt(image.width);
			image.height = Mathf.RoundToInt(image.width / ratio);
		} else if (scaling == ProportionScale.Automatic) {
			float scale = 1.0f;

			// Automatic fits the drawn proportions inside the current box: a 200x100 box with
			// drawn size 50x50 is the wider, so scale = 100 / 50 = 2 and the result is 100x100.
			if (((float)image.width / image.height) > (width / height)) {
				scale = image.height / height;
			} else {
				scale = image.width / width;
			}

			image.width = Mathf.RoundToInt(width * scale);
			image.height = Mathf.RoundToInt(height * scale);
		}
	}

	/// <summary>
	/// Shared by the GetTimeAs methods; each clears it first and returns ToString, a new string, so
	/// later calls do not alter earlier results.
	/// </summary>
	static private System.Text.StringBuilder sBuilder = new System.Text.StringBuilder(32);

	static private string seconds = "s";
	static private string minutes = "m";
	static private string hours = "h";
	static private string days = "d";
	static private string daysLong = "days";
	static private string hoursLong = "hours";
	static private string minutesLong = "minutes";
	static private string secondsLong = "seconds";

	/// <summary>
	/// Appends to the caller's builder without clearing it; seconds are always written, even when
	/// zero.
	/// </summary>
	public static void TimeLeftToString(System.TimeSpan timeLeft, ref StringBuilder sb) {
		if (timeLeft.Days > 0) {
			// Hours are written whenever days are, and minutes whenever hours or days are, so 1 day
			// 0 h 0 min 5 s gives "1d0h0m5s".
			sb.AppendNumber(timeLeft.Days).Append(days);
		}
		if (timeLeft.Hours > 0 || timeLeft.Days > 0) {
			sb.AppendNumber(timeLeft.Hours).Append(hours);
		}
		if (timeLeft.Minutes > 0 || timeLeft.Hours > 0 || timeLeft.Days > 0) {
			sb.AppendNumber(timeLeft.Minutes).Append(minutes);
		}
		sb.AppendNumber(timeLeft.Seconds).Append(seconds);
	}

	static public Vector3 GetPositionOnScreen(this Vector3 worldPosition)
	{
		Camera mainCamera = Camera.main;
		if (!mainCamera) return Vector3.zero;

		// The point is made relative to the screen centre and scaled so the screen height spans
		// 1334 units: at height 667 the factor is 2, and a point 100 px right of centre gives x
		// 200. z stays the depth from WorldToScreenPoint; with no main camera the result is zero.
		Vector3 pos = mainCamera.WorldToScreenPoint(worldPosition);

		const float defaultHeight = 1334;
		float ar = defaultHeight / Screen.height;
		var center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

		pos.x -= center.x;
		pos.y -= center.y;

		pos.x *= ar;
		pos.y *= ar;

		return pos;
	}

	static public bool GetPositionOnScreenClamped(Vector3 worldPosition, out Vector3 screenPosition)
	{
		// A zero offset clamps to the camera's exact pixel rectangle.
		return GetPositionOnScreenClamped(worldPosition, out screenPosition, Vector4.zero);
	}

	static public bool GetPositionOnScreenClamped(Vector3 worldPosition, out Vector3 screenPosition, Vector4 offset)
	{
		Camera mainCamera = Camera.main;
		if (!mainCamera) {
			screenPosition = Vector3.zero;
			return false;
		}

		Vector3 pos = mainCamera.WorldToScreenPoint(worldPosition);

		bool clamped = false;

		// offset.x and offset.y are the lowest allowed x and y, while offset.z and offset.w widen
		// the upper bounds; for a 1024-wide camera with zero offset, x = -50 becomes 0, then 0 -
		// 512 = -512 before scaling. A clamped point has z 0, otherwise z keeps its depth.
		if (pos.x < offset.x || pos.y < offset.y || pos.x > mainCamera.pixelWidth + offset.z || pos.y > mainCamera.pixelHeight + offset.w)
		{
			pos = new Vector3(
				Mathf.Clamp(pos.x, offset.x, mainCamera.pixelWidth + offset.z),
				Mathf.Clamp(pos.y, offset.y, mainCamera.pixelHeight + offset.w), 
				0);
			clamped = true;
		}

		// Same centring as GetPositionOnScreen, but with the camera's pixel size and a factor of
		// 1536 / pixelHeight.
		const float defaultHeight = 1536.0f;
		float ar = defaultHeight / mainCamera.pixelHeight;
		var center = new Vector2(mainCamera.pixelWidth * 0.5f, mainCamera.pixelHeight * 0.5f);

		pos.x -= center.x;
		pos.y -= center.y;

		pos.x *= ar;
		pos.y *= ar;

		screenPosition = pos;

		return clamped;
	}

	/// <summary>
	/// A pixel position, not a world point; zero without a main camera.
	/// </summary>
	static public Vector3 CenterOfScreen() {
		Camera mainCamera = Camera.main;
		if (mainCamera == null) {
			return Vector3.zero;
		}
		
		return new Vector3( mainCamera.pixelWidth * 0.5f, mainCamera.pixelHeight * 0.5f, 0 );
	}

	#endregion

	#region Process of trace

	static public Vector3 TraceGroundCenterOfScreen() {
		Camera mainCamera = Camera.main;
		if (mainCamera == null) {
			return Vector3.zero;
		}

		RaycastHit hitInfo;
		// Viewport (0.5, 0.5) is the centre of the camera's view; no camera and no ground hit both
		// give Vector3.zero.
		Ray ray = mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

		if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, GroundLayerMask)) {
			return hitInfo.point;
		}

		return Vector3.zero;
	}

	static public bool TraceGround(Ray ray, out RaycastHit hitInfo) {
		return Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, GroundLayerMask);
	}

	static public void DontDestroyOnLoad(GameObject obj)
	{
		if( obj == null )
			return;

		// Adds the component only once; a second call logs an error against obj and leaves it
		// unchanged.
		DontDestroyOnLoad component = obj.GetComponent<DontDestroyOnLoad>();
		if(component)
		{
			Debug.LogError("Object already has DontDestroyOnLoad component", obj);
			return;		
		}

		obj.AddComponent<DontDestroyOnLoad>();
	}

    #endregion

	public static string GetIdfa()
	{
		return "asdf";
	}

	static public string GetTimeAsStringHoursMinutesOnly(System.TimeSpan timeLeft)
	{
		if (sBuilder != null) {
			sBuilder.Length = 0;

			// Days fold into total hours without rounding (1 day 3 h gives "27h"); otherwise the
			// leading unit is rounded up, so 2 h 10 min gives "3h", 30 s gives "1m", and zero or
			// negative spans give an empty string.
			if (timeLeft.Days > 0) {
				sBuilder.Append(timeLeft.Days*24+timeLeft.Hours);
				sBuilder.Append(hours);
			}
			else
			if (timeLeft.Hours > 0) {
				sBuilder.Append(timeLeft.Hours+1);
				sBuilder.Append(hours);
			}
			else
			if (timeLeft.Minutes > 0) {
				sBuilder.Append(timeLeft.Minutes + 1);
				sBuilder.Append(minutes);
			}
			else
			if (timeLeft.Seconds > 0) {
				sBuilder.Append(1);
				sBuilder.Append(minutes);
			}
			else
				return string.Empty;
			
			return sBuilder.ToString();
		}
		return string.Empty;
	}

	static public string GetTimeAsString(System.TimeSpan timeLeft) {
		if (sBuilder != null) {
			sBuilder.Length = 0;
			
			// Writes at most two units, the second only when non-zero: days with hours, hours with
			// minutes, minutes alone from ten on, or minutes with seconds below ten.
			if (timeLeft.Days > 0) {
				sBuilder.AppendNumber(timeLeft.Days).Append(days);
				if (timeLeft.Hours > 0) {
					sBuilder.AppendNumber(timeLeft.Hours).Append(hours);
				}
			}
			else 
			if (timeLeft.Hours > 0) {
				sBuilder.AppendNumber(timeLeft.Hours).Append(hours);
				if (timeLeft.Minutes > 0) {
					sBuilder.AppendNumber(timeLeft.Minutes).Append(minutes);
				}
			}
			else
			if (timeLeft.Minutes > 0) {
				if (timeLeft.Minutes >= 10) {
					sBuilder.AppendNumber(timeLeft.Minutes).Append(minutes);
				} else {
					sBuilder.AppendNumber(timeLeft.Minutes).Append(minutes);
					sBuilder.AppendNumber(timeLeft.Seconds).Append(seconds);
				}
			}
			else 
			if (timeLeft.Seconds > 0) {
				sBuilder.AppendNumber(timeLeft.Seconds).Append(seconds);
			} else {
				// Zero and negative spans both reach here, giving "0s".
				sBuilder.Append(0 + seconds);
			}

			return sBuilder.ToString();
		}
		return string.Empty;
	}

	static public string GetTimeAsShortString(System.TimeSpan timeLeft, bool bDaysAsHours = false) {
        sBuilder.Length = 0;

        // Only the largest non-zero unit is written, truncated; bDaysAsHours turns 1 day 5 h into
        // 29 hours instead of 1 day.
        if (timeLeft.Days > 0 && !bDaysAsHours)
        {
            sBuilder.AppendNumber(timeLeft.Days).Append(days);
        }
        else if(timeLeft.Days > 0 && bDaysAsHours)
        {
            sBuilder.AppendNumber(timeLeft.Days * 24 + timeLeft.Hours).Append(hours);
        }
        else if (timeLeft.Hours > 0)
        {
            sBuilder.AppendNumber(timeLeft.Hours).Append(hours);
        }
        else if (timeLeft.Minutes > 0)
        {
            sBuilder.AppendNumber(timeLeft.Minutes).Append(minutes);
        }
        else
        {
            sBuilder.AppendNumber(timeLeft.Seconds).Append(seconds);
        }

		return sBuilder.ToString();
	}

	/// <summary>
	/// Same choice of unit as GetTimeAsShortString, with the long unit names.
	/// </summary>
	static public string GetTimeAsShortStringLongNames(System.TimeSpan timeLeft, bool bDaysAsHours = false) {
		sBuilder.Length = 0;
		
		if (timeLeft.Days > 0 && !bDaysAsHours)
		{
			sBuilder.AppendNumber(timeLeft.Days).Append(daysLong);
		}
		else if(timeLeft.Days > 0 && bDaysAsHours)
		{
			sBuilder.AppendNumber(timeLeft.Days * 24 + timeLeft.Hours).Append(hoursLong);
		}
		else if (timeLeft.Hours > 0)
		{
			sBuilder.AppendNumber(timeLeft.Hours).Append(hoursLong);
		}
		else if (timeLeft.Minutes > 0)
		{
			sBuilder.AppendNumber(timeLeft.Minutes).Append(minutesLong);
		}
		else
		{
			sBuilder.AppendNumber(timeLeft.Seconds).Append(secondsLong);
		}
		
		return sBuilder.ToString();
	}

	public static float DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
		return Vector3.Magnitude(ProjectPointLine(point, lineStart, lineEnd) - point);
	}

	/// <summary>
	/// Clamping the projection to 0..length keeps the result on the segment: start (0,0,0), end
	/// (10,0,0) and point (15,3,0) give dot 15, clamped to 10, so (10,0,0), and DistancePointLine
	/// returns sqrt(34).
	/// </summary>
	public static Vector3 ProjectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
		Vector3 startPoint = point - lineStart;
		Vector3 endPoint = lineEnd - lineStart;

		float length = endPoint.magnitude;
		Vector3 direction = endPoint;
		
		// For a segment no longer than 0.000001 the direction stays unnormalised, and the clamp to
		// that tiny length leaves the result at about lineStart.
		if (length > 0.000001f) {
			direction /= length;
		}
		
		float projectLength = Mathf.Clamp(Vector3.Dot(direction, startPoint), 0, length);
		return lineStart + direction * projectLength;
	}

	/// <summary>
	/// Only the space character counts: an empty string returns true, a tab returns false, and null
	/// throws on Length.
	/// </summary>
	public static bool ConsistsOfWhiteSpace(string s)
	{
		int len = s.Length;
		for (int i = 0; i < len; i++)
		{
			if (s[i] != ' ')
				return false;
		}
		return true;
	}

}
