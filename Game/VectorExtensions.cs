/*
 * Extension helpers for Unity value types, transforms and StringBuilder. The Compare overloads
 * check equality field by field. The XZ and XY helpers measure or normalize a vector in one plane
 * and zero the third axis. The StringBuilder methods format integers and trim whitespace inside
 * the existing builder rather than through new strings. AppendNumber writes its digits backwards
 * and then relies on Swap to reverse only the span it appended, so text already in the builder is
 * left in place.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class VectorExtensions {


	/// <summary>
	/// Resets position, scale and rotation relative to the parent and returns the same transform,
	/// so calls can be chained.
	/// </summary>
	public static Transform ResetLocal(this Transform t) {
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		t.localRotation = Quaternion.identity;
        return t;
	}

	/// <summary>
	/// Exact float comparison with no tolerance, unlike Unity's == operators, which allow a small
	/// error.
	/// </summary>
	public static bool Compare(this Vector3 lhs, Vector3 rhs) {
		// A NaN component makes != true, so a vector holding NaN never compares equal, not even to
		// itself.
		if (lhs.x != rhs.x) {
			return false;
		}
		if (lhs.y != rhs.y) {
			return false;
		}
		if (lhs.z != rhs.z) {
			return false;
		}
		return true;
	}

	public static bool Compare(this Vector2 lhs, Vector2 rhs) {
		if (lhs.x != rhs.x) {
			return false;
		}
		if (lhs.y != rhs.y) {
			return false;
		}
		return true;
	}

	public static bool Compare(this Vector4 lhs, Vector4 rhs) {
		if (lhs.x != rhs.x) {
			return false;
		}
		if (lhs.y != rhs.y) {
			return false;
		}
		if (lhs.z != rhs.z) {
			return false;
		}
		if (lhs.w != rhs.w) {
			return false;
		}
		return true;
	}

	public static bool Compare(this Color lhs, Color rhs) {
		if (lhs.a != rhs.a) {
			return false;
		}
		if (lhs.r != rhs.r) {
			return false;
		}
		if (lhs.g != rhs.g) {
			return false;
		}
		if (lhs.b != rhs.b) {
			return false;
		}
		return true;
	}

	public static bool Compare(this Quaternion lhs, Quaternion rhs) {
		if (lhs.x != rhs.x) {
			return false;
		}
		if (lhs.y != rhs.y) {
			return false;
		}
		if (lhs.z != rhs.z) {
			return false;
		}
		if (lhs.w != rhs.w) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Width, height, x and y fully describe a Rect, so all four matching means the rects are
	/// equal.
	/// </summary>
	public static bool Compare(this Rect lhs, Rect rhs) {
		if (lhs.width != rhs.width) {
			return false;
		}
		if (lhs.height != rhs.height) {
			return false;
		}
		if (lhs.x != rhs.x) {
			return false;
		}
		if (lhs.y != rhs.y) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// The matrix is passed by ref to avoid copying 16 floats.
	/// </summary>
	public static bool Compare(this Matrix4x4 lhs, ref Matrix4x4 rhs) {
		if (lhs.m00 != rhs.m00) {
			return false;
		}
		if (lhs.m01 != rhs.m01) {
			return false;
		}
		if (lhs.m02 != rhs.m02) {
			return false;
		}
		if (lhs.m03 != rhs.m03) {
			return false;
		}
		if (lhs.m10 != rhs.m10) {
			return false;
		}
		if (lhs.m11 != rhs.m11) {
			return false;
		}
		if (lhs.m12 != rhs.m12) {
			return false;
		}
		if (lhs.m13 != rhs.m13) {
			return false;
		}
		if (lhs.m20 != rhs.m20) {
			return false;
		}
		if (lhs.m21 != rhs.m21) {
			return false;
		}
		if (lhs.m22 != rhs.m22) {
			return false;
		}
		if (lhs.m23 != rhs.m23) {
			return false;
		}
		if (lhs.m30 != rhs.m30) {
			return false;
		}
		if (lhs.m31 != rhs.m31) {
			return false;
		}
		if (lhs.m32 != rhs.m32) {
			return false;
		}
		if (lhs.m33 != rhs.m33) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Static overload that is not an extension and takes both matrices by ref; it is called as
	/// VectorExtensions.Compare(ref a, ref b).
	/// </summary>
	public static bool Compare(ref Matrix4x4 lhs, ref Matrix4x4 rhs) {
		if (lhs.m00 != rhs.m00) {
			return false;
		}
		if (lhs.m01 != rhs.m01) {
			return false;
		}
		if (lhs.m02 != rhs.m02) {
			return false;
		}
		if (lhs.m03 != rhs.m03) {
			return false;
		}
		if (lhs.m10 != rhs.m10) {
			return false;
		}
		if (lhs.m11 != rhs.m11) {
			return false;
		}
		if (lhs.m12 != rhs.m12) {
			return false;
		}
		if (lhs.m13 != rhs.m13) {
			return false;
		}
		if (lhs.m20 != rhs.m20) {
			return false;
		}
		if (lhs.m21 != rhs.m21) {
			return false;
		}
		if (lhs.m22 != rhs.m22) {
			return false;
		}
		if (lhs.m23 != rhs.m23) {
			return false;
		}
		if (lhs.m30 != rhs.m30) {
			return false;
		}
		if (lhs.m31 != rhs.m31) {
			return false;
		}
		if (lhs.m32 != rhs.m32) {
			return false;
		}
		if (lhs.m33 != rhs.m33) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// lhs is the destination and rhs the source; all sixteen entries are copied, and rhs is left
	/// unchanged even though it is passed by ref.
	/// </summary>
	public static void CopyFrom(ref Matrix4x4 lhs, ref Matrix4x4 rhs) 
	{
		lhs.m00 = rhs.m00;
		lhs.m01 = rhs.m01;
		lhs.m02 = rhs.m02;
		lhs.m03 = rhs.m03;
		lhs.m10 = rhs.m10;
		lhs.m11 = rhs.m11;
		lhs.m12 = rhs.m12;
		lhs.m13 = rhs.m13;
		lhs.m20 = rhs.m20;
		lhs.m21 = rhs.m21;
		lhs.m22 = rhs.m22;
		lhs.m23 = rhs.m23;
		lhs.m30 = rhs.m30;
		lhs.m31 = rhs.m31;
		lhs.m32 = rhs.m32;
		lhs.m33 = rhs.m33;
	}

	/// <summary>
	/// Length in the horizontal plane only: (3, 7, 4) gives 5.
	/// </summary>
	public static float LengthXZ(this Vector3 v) {
		return Mathf.Sqrt(v.x*v.x + v.z*v.z);
	}

	public static float SqrLengthXZ(this Vector3 v) {
		return v.x*v.x + v.z*v.z;
	}

	/// <summary>
	/// Example: (3, 9, 4) with length 10 has an XZ length of 5, becomes (0.6, 1.8, 0.8), drops Y to
	/// give (0.6, 0, 0.8), and returns (6, 0, 8).
	/// </summary>
	public static Vector3 SetLengthXZ(this Vector3 v, float length) {
		float vlength = Mathf.Sqrt(v.x*v.x + v.z*v.z);

		if (vlength != 0) {
			v /= vlength;
		}

		// Y is dropped after dividing, so the result is horizontal with the given length; a zero
		// XZ vector gives zero.
		v.y = 0;

		return v*length;
	}

	/// <summary>
	/// Unity's normalized returns zero for a vector too short to normalize, so such input yields a
	/// zero vector whatever the length.
	/// </summary>
	public static Vector3 SetLength(this Vector3 v, float length) {
		return v.normalized * length;
	}

	/// <summary>
	/// Returns a unit horizontal direction; when X and Z are both zero the result is (0, 0, 0),
	/// because Y is cleared as well.
	/// </summary>
	public static Vector3 NormalizeXZ(this Vector3 v) {
		float vlength = Mathf.Sqrt(v.x*v.x + v.z*v.z);
		
		if (vlength != 0) {
			v /= vlength;
		}
		
		v.y = 0;
		
		return v;
	}

	/// <summary>
	/// The out value is the XZ length measured before dividing, so a caller gets both direction and
	/// distance from one square root.
	/// </summary>
	public static Vector3 NormalizeXZ(this Vector3 v, out float length) {
		length = Mathf.Sqrt(v.x*v.x + v.z*v.z);
		
		if (length != 0) {
			v /= length;
		}
		
		v.y = 0;
		
		return v;
	}

	/// <summary>
	/// Same as NormalizeXZ, but in the XY plane, with Z cleared.
	/// </summary>
	public static Vector3 NormalizeXY(this Vector3 v) {
		float vlength = Mathf.Sqrt(v.x*v.x + v.y*v.y);
		
		if (vlength != 0) {
			v /= vlength;
		}
		
		v.z = 0;
		
		return v;
	}

	public static Vector3 NormalizeXY(this Vector3 v, out float length) {
		length = Mathf.Sqrt(v.x*v.x + v.y*v.y);
		
		if (length != 0) {
			v /= length;
		}
		
		v.z = 0;
		
		return v;
	}

	/// <summary>
	/// The search includes this transform itself and skips inactive children, which is the default
	/// of GetComponentsInChildren. It returns the first match in that call's order, or null.
	/// </summary>
	public static Transform FindChildByName(this Transform transform, string name) {
		var children = transform.GetComponentsInChildren<Transform>();

		for (int i = 0, j = children.Length; i < j; ++i) {
			var child = children[i];
			if (child.name == name) {
				return child;
			}
		}

		return null;
	}
}

public static class StringBuilderExtension {
	/// <summary>
	/// Maps a digit 0..9 to its character, so numbers are appended without allocating a string.
	/// </summary>
	private static char[] intToChar = new char[] {
		'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
	};

	public static void Swap(this StringBuilder sb, int startIndex, int endIndex) {
		// Reverses characters startIndex..endIndex in place; both indices are included.
		var len = (endIndex - startIndex + 1) / 2;
		// An odd span leaves its middle character in place: five characters give len 2, swapping 0
		// with 4 and 1 with 3.
		for (int i = 0; i < len; ++i) {
			var t = sb[startIndex + i];
			sb[startIndex + i] = sb[endIndex - i];
			sb[endIndex - i] = t;
		}
	}

    public static StringBuilder AppendNumber(this StringBuilder sb, int number, bool addPositiveSign = false, bool useThousandSeparator = false) {
        int startIndex = sb.Length;

        bool neg;

        uint unumber;
        if (number < 0) {
            // -int.MinValue overflows back to itself, and its cast to uint gives 2147483648, the
            // right magnitude.
            unumber = (uint) (number == int.MinValue ? number : -number);
            neg = true;
        } else {
            unumber = (uint) number;
            neg = false;
        }
        // c counts the digits written so far. A separator follows every third digit only while
        // more digits remain, so 123 stays "123" and 1000 becomes "0,001" reversed to "1,000".
        int c = 1;
        do {
            // Digits are written lowest first with the sign last, then reversed: -1234 with
            // separators becomes "4321,-" and then "-1,234".
            sb.Append(intToChar[unumber % 10]);
            unumber /= 10;
            if (useThousandSeparator && unumber != 0 && ((c % 3) == 0)) {
                sb.Append(',');
            }
            c++;
        } while (unumber != 0);
        if (neg) {
            sb.Append('-');
        } else if (addPositiveSign) {
            sb.Append('+');
        }
        sb.Swap(startIndex, sb.Length - 1);

        return sb;
    }

    /// <summary>
    /// Works like the int overload without a sign. The do-while runs at least once, so zero appends
    /// "0".
    /// </summary>
    public static StringBuilder AppendNumber(this StringBuilder sb, uint unumber, bool useThousandSeparator = false) {
        int startIndex = sb.Length;

        int c = 1;
        do {
            sb.Append(intToChar[unumber % 10]);
            unumber /= 10;
            if (useThousandSeparator && unumber != 0 && ((c % 3) == 0)) {
                sb.Append(',');
            }
            c++;
        } while (unumber != 0);
        sb.Swap(startIndex, sb.Length - 1);

        return sb;
    }

	/// <summary>
	/// Shortens Length in place and returns the same builder. char.IsWhiteSpace counts tabs and
	/// newlines, and an all-whitespace builder ends with Length 0.
	/// </summary>
	public static StringBuilder TrimEnd(this StringBuilder sb)
	{
		// A null builder is returned as null.
		if (sb == null || sb.Length == 0) return sb;

        int cutoff = sb.Length - 1;
        while (cutoff >= 0)
        {
            if (!char.IsWhiteSpace(sb[cutoff]))
                break;
            cutoff--;
        }
        if (cutoff < sb.Length - 1)
        {
			sb.Length = cutoff + 1;
        }
		return sb;
	}

	public static StringBuilder Trim(this StringBuilder sb)
	{
		if (sb == null || sb.Length == 0) return sb;

		int startIndex = 0;
		int sbLength = sb.Length;
		// For an all-whitespace builder startIndex reaches sbLength, and the later loop drives
		// cutoff to -1.
		while (startIndex < sbLength)
		{
			if (!char.IsWhiteSpace(sb[startIndex]))
				break;
			
			startIndex++;
		}
		int cutoff = sb.Length - 1;
		while (cutoff >= 0)
		{
			if (!char.IsWhiteSpace(sb[cutoff]))
				break;
			cutoff--;
		}
		
		if (cutoff < sb.Length - 1)
		{
			sb.Length = cutoff + 1;
		}
		// When the builder was all whitespace its Length is already 0 here, so Min keeps the
		// Remove count at 0 instead of past the end.
		if (startIndex > 0)
		{
			// Trailing space is cut before leading space so the Remove shift does not affect the
			// end index.
			sb = sb.Remove(0, Mathf.Min(startIndex, sb.Length));
		}
		return sb;
	}
}
