using UnityEngine;
using System.Collections;

/// <summary>
/// A character's firing loop: while its squad can shoot the visible target it aims, fires bursts
/// from its magazine and reloads, all timed by the weapon's stats. Deactivating the character ends
/// the loop, so Squad restarts it with StartThinking.
/// </summary>
public class CharacterAI : NGBehaviour
{
    internal Character character;

    internal void StartThinking()
    {
        StopAllCoroutines();
        StartCoroutine(Think());
    }

    Character GetTarget()
    {
        Squad squad = character.squad;
        if (!squad || !squad.shootAI || !squad.shootAI.canShootTarget)
            return null;

        Character target = squad.shootAI.closestVisibleTarget.GetComponent<Character>();
        return (target && target.isAlive) ? target : null;
    }

    IEnumerator Think()
    {
        WeaponModule.WeaponStat stat = character.weaponStats;
        if (!stat)
            yield break;

        int bullets = stat.magazine_size;
        while (character.isAlive)
        {
            if (!GetTarget())
            {
                yield return null;
                continue;
            }

            yield return new WaitForSeconds(stat.aiming_time);

            for (int i = 0; i < stat.burst_amount && bullets > 0; i++)
            {
                Character target = GetTarget();
                if (!target || !character.isAlive)
                    break;

                character.Shoot(target);
                bullets--;
                yield return new WaitForSeconds(stat.shootStep);
            }

            if (bullets <= 0)
            {
                yield return new WaitForSeconds(stat.reload_time);
                bullets = stat.magazine_size;
            }
            else
            {
                yield return new WaitForSeconds(stat.burst_wait);
            }
        }
    }
}
