/*
 * Remembers in PlayerPrefs that the feedback form has been shown, and sends the player's like or
 * dislike to analytics before returning to the main menu.
 */
using UnityEngine;

public class FeedbackForm : MonoBehaviour
{
    public GameObject container;
    private static bool inited = false;
    private static int gaveFeedback = 0;

    /// <summary>
    /// Loads the stored flag when the key exists; the prompt is offered only while the flag is 0.
    /// </summary>
    public static bool ShouldPrompt()
    {
        if (!inited && PlayerPrefs.HasKey("GaveFeedback"))
        {
            gaveFeedback = PlayerPrefs.GetInt("GaveFeedback");
        }

        return gaveFeedback == 0;
    }

    /// <summary>
    /// Just enabling the form counts as feedback given, so the prompt is not offered again even if
    /// the player leaves without answering.
    /// </summary>
    void OnEnable()
    {
        PlayerPrefs.SetInt("GaveFeedback", 1);
        gaveFeedback = 1;
    }

    public void OnLike()
    {
        AnalyticsEventSender.SendRateGameEvent(true);
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void OnDislike()
    {
        AnalyticsEventSender.SendRateGameEvent(false);
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }
}
