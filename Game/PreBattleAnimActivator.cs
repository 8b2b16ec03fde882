/*
 * Drives the pre-battle intro from static MatchManager events. Starting the intro activates the
 * BattleStart object and fills both name labels, and rank events reveal and set the rank icons.
 * The rank sprites are hidden on each enable and shown again only when a rank above 0 arrives.
 * Handlers are added in Start and removed in OnDestroy, so events are still handled while the
 * object is inactive.
 */
using UnityEngine;

public class PreBattleAnimActivator : MonoBehaviour
{
    public GameObject battleStart;
    public UILabel playerNameLabel;
    public UILabel opponenNameLabel;
    public UISprite playerRankSprite;
    public UISprite opponentRankSprite;

    // Use this for initialization
    void Start()
    {
        Subscribe();

        if (battleStart == null)
        {
            // Looked up by name among this transform's direct children when nothing is assigned in
            // the inspector.
            Transform bsTransform = transform.FindChild("BattleStart");
            if (bsTransform != null)
            {
                battleStart = bsTransform.gameObject;
            }
        }
    }

    void OnEnable()
    {
        if (playerRankSprite)
            NGUITools.SetActive(playerRankSprite.gameObject, false);
        if (opponentRankSprite)
            NGUITools.SetActive(opponentRankSprite.gameObject, false);
    }

    void OnDestroy()
    {
        UnSubscribe();
    }

    void Subscribe()
    {
        // Removing first keeps each handler registered once.
        UnSubscribe();
        MatchManager.onStartPrebattleAnim += OnStartPreBattleAnim;
        MatchManager.onNamesChanged += OnNamesChanged;
        MatchManager.onRanksChanged += OnRanksChanged;
    }

    void UnSubscribe()
    {
        MatchManager.onStartPrebattleAnim -= OnStartPreBattleAnim;
        MatchManager.onNamesChanged -= OnNamesChanged;
        MatchManager.onRanksChanged -= OnRanksChanged;
    }

    void OnStartPreBattleAnim(string player, string opponent)
    {
        if (battleStart != null)
            NGUITools.SetActive(battleStart, true);

        // Names are also applied when the intro starts, so a start event alone fills the labels.
        OnNamesChanged(player, opponent);
    }

    void OnNamesChanged(string player, string opponent)
    {
        if (playerNameLabel != null)
        {
            playerNameLabel.text = player;
        }
        if (opponenNameLabel != null)
        {
            opponenNameLabel.text = opponent;
        }
    }

    void OnRanksChanged(int player, int opponent)
    {
        if (playerRankSprite != null)
        {
            // A rank of 0 or below leaves the sprite hidden and its icon unchanged.
            if (player > 0)
            {
                NGUITools.SetActive(playerRankSprite.gameObject, true);
                playerRankSprite.spriteName = ProfileManager.GetRankIcon(player);
            }
        }
        if (opponentRankSprite != null)
        {
            if (opponent > 0)
            {
                NGUITools.SetActive(opponentRankSprite.gameObject, true);
                opponentRankSprite.spriteName = ProfileManager.GetRankIcon(opponent);
            }
        }
    }
}
