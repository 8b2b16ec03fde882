/*
 * Draws a small overlay in the top-right corner with the frame rate and, when a network client
 * exists, its round-trip time. The frame rate is recomputed about once a second from the rendered
 * frames counted since the last refresh, and the label is rebuilt every GUI call in a reused
 * builder.
 */
using System.Diagnostics;

using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    Stopwatch watch = Stopwatch.StartNew();

    float lastUpdateFrame;

    /// <summary>
    /// Both capacity and maximum capacity are 32, so appending past 32 characters throws; "FPS:
    /// 60\nPing: 123" fits.
    /// </summary>
    System.Text.StringBuilder sb = new System.Text.StringBuilder(32, 32);

    int currentFPS;

    internal void OnGUI()
    {
        const float WIDTH = 562.5F;
        const float HEIGHT = 1000.5F;
        float widthScale = Screen.width / WIDTH;
        float heightScale = Screen.height / HEIGHT;
        Vector3 scale = new Vector3(widthScale, heightScale, 1F);
        // GUI coordinates are scaled so the layout below can be written for a fixed 562.5 by
        // 1000.5 space on any screen size.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);

        // 1s elapsed since last refresh.
        if (watch.ElapsedMilliseconds > 1000)
        {
            float elapsedSeconds = watch.ElapsedMilliseconds / 1000f;
            // Frames are measured against the frame count saved at the last refresh. For example,
            // 61 frames over 1.016 s rounds to 60.
            float renderedFrames = Time.renderedFrameCount - lastUpdateFrame;

            if (elapsedSeconds > 0)
            {
                // Actual FPS count
                currentFPS = Mathf.RoundToInt(renderedFrames / elapsedSeconds);
            }
            else
            {
                currentFPS = 9999;
            }

            watch.Reset();
            watch.Start();
            lastUpdateFrame = Time.renderedFrameCount;
        }
        // Setting the length to zero clears the builder without allocating a new one.
        sb.Length = 0;
        sb.Append("FPS: ").AppendNumber(currentFPS);

        // Ping
        if (UnityEngine.Networking.NetworkManager.singleton != null
            && UnityEngine.Networking.NetworkManager.singleton.client != null)
        { 
            sb.Append("\nPing: ").AppendNumber(UnityEngine.Networking.NetworkManager.singleton.client.GetRTT());
        }


        string str = sb.ToString();
        Vector2 size = GUI.skin.label.CalcSize(new GUIContent(str));
        // Padding of 10 is added and the text is right-aligned against WIDTH.
        size.x += 10f;
        // The black copy sits one unit right and down, and the white copy drawn on top gives the
        // text a shadow.
        var shadow = new Rect(WIDTH - size.x, 1, size.x, size.y);
        var label = new Rect(WIDTH - 1 - size.x, 0, size.x, size.y);
        GUI.contentColor = Color.black;
        GUI.Label(shadow, str);
        GUI.contentColor = Color.white;
        GUI.Label(label, str);
    }
}
