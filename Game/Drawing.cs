/*
 * Draws straight lines in immediate-mode GUI by stretching and rotating a shared 1x1 white
 * texture. The overloads take world points through a camera, a rectangle's diagonal, or screen
 * points. They fill in GUI.contentColor and a width of 1 where omitted, and all end in the Vector2
 * overload. That overload must run inside OnGUI, because it relies on GUI.DrawTexture and the GUI
 * matrix.
 */
using UnityEngine;

public class Drawing
{
    private static Texture2D lineTex;

    public static Texture2D LineTex
    {
        get
        {
            // Unity's overloaded bool check also treats a destroyed texture as missing, so the
            // texture is rebuilt if it was destroyed.
            if (!lineTex)
            {
                lineTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                lineTex.SetPixel(0, 0, Color.white);
                lineTex.Apply();
            }
            return lineTex;
        }
    }

    public static void DrawLine(Camera cam, Vector3 pointA, Vector3 pointB)
    {
        DrawLine(cam, pointA, pointB, GUI.contentColor, 1.0f);
    }

    public static void DrawLine(Camera cam, Vector3 pointA, Vector3 pointB, Color color)
    {
        DrawLine(cam, pointA, pointB, color, 1.0f);
    }

    public static void DrawLine(Camera cam, Vector3 pointA, Vector3 pointB, float width)
    {
        DrawLine(cam, pointA, pointB, GUI.contentColor, width);
    }

    public static void DrawLine(Camera cam, Vector3 pointA, Vector3 pointB, Color color, float width)
    {
        Vector3 pointAW = cam.WorldToScreenPoint(pointA);
        Vector3 pointBW = cam.WorldToScreenPoint(pointB);
        // Screen points have their origin at the bottom left and GUI coordinates at the top left,
        // so y is flipped. With a screen height of 1080, y = 100 becomes 980.
        pointAW.y = Screen.height - pointAW.y;
        pointBW.y = Screen.height - pointBW.y;
        DrawLine(new Vector2(pointAW.x, pointAW.y), new Vector2(pointBW.x, pointBW.y), color, width);
    }

    public static void DrawLine(Rect rect)
    {
        DrawLine(rect, GUI.contentColor, 1f);
    }

    public static void DrawLine(Rect rect, Color color)
    {
        DrawLine(rect, color, 1f);
    }

    public static void DrawLine(Rect rect, float width)
    {
        DrawLine(rect, GUI.contentColor, width);
    }

    public static void DrawLine(Rect rect, Color color, float width)
    {
        // The rectangle is read as a line from its top-left corner to the corner diagonally
        // opposite.
        DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width);
    }

    public static void DrawLine(Vector2 pointA, Vector2 pointB)
    {
        DrawLine(pointA, pointB, GUI.contentColor, 1.0f);
    }

    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color)
    {
        DrawLine(pointA, pointB, color, 1.0f);
    }

    public static void DrawLine(Vector2 pointA, Vector2 pointB, float width)
    {
        DrawLine(pointA, pointB, GUI.contentColor, width);
    }

    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {

        // Endpoints are truncated to whole pixels before the angle and length are computed.
        pointA.x = (int)(pointA.x);
        pointA.y = (int)(pointA.y);

        pointB.x = (int)(pointB.x);
        pointB.y = (int)(pointB.y);

        Color savedColor = GUI.color;
        GUI.color = color;
        Matrix4x4 savedMatrix = GUI.matrix;
        // The angle is in degrees, as RotateAroundPivot expects. A = (0,0) and B = (0,10) give 90
        // degrees and a length of 10, so the horizontal 10-by-width rect drawn at A rotates to
        // point down along the segment.
        float angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * 180f / Mathf.PI;
        float magnitude = (pointA - pointB).magnitude;
        GUIUtility.RotateAroundPivot(angle, pointA);
        GUI.DrawTexture(new Rect(pointA.x, pointA.y, magnitude, width), LineTex);
        // The GUI matrix and color are restored so later GUI calls in the same OnGUI are not
        // rotated or tinted.
        GUI.matrix = savedMatrix;
        GUI.color = savedColor;
    }
}
