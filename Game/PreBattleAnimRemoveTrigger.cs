/*
 * Hides its own object and asks the match manager, if one exists, to stop the pre-battle
 * animation.
 */
using UnityEngine;

public class PreBattleAnimRemoveTrigger : MonoBehaviour
{
    public void DisableGameObject()
    {
        if (gameObject != null)
        {
            NGUITools.SetActive(gameObject, false);
        }
        if (MatchManager.instance)
        {
            MatchManager.instance.StopPrebattleAnim();
        }
    }
}
