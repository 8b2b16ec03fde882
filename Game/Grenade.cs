/*
 * Acts as a thrown projectile that removes itself when it hits anything or when its height drops
 * to zero or below. Its destruction in OnDestroy triggers Explode. While a match is running,
 * Explode spawns a timed explosion effect, plays one random sound at the grenade's position and
 * passes that position to the exploded callback. Update also turns the visual model to face the
 * direction of travel.
 */
using UnityEngine;
using System;

public class Grenade : NGBehaviour
{
    public GameObject explosionPrefab;
    public AudioClip[] explosionSounds;
    public Rigidbody rigidBody;
    public Transform grenadeTransform;

    /// <summary>
    /// Receives the world position of the explosion; it is left unset unless another object assigns
    /// a handler.
    /// </summary>
    public Action<Vector3> exploded;

    private void OnCollisionEnter(Collision collision)
    {       
        // Any contact ends the grenade, and the explosion itself runs from OnDestroy, so a
        // collision and a drop below height zero both take the same path.
        GameObject.Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (MatchManager.instance && MatchManager.instance.matchStarted)
            Explode();
    }

    public void Explode()
    {
        if (!MatchManager.instance || !MatchManager.instance.matchStarted)
            return;

        if (explosionPrefab)
        {
            var explosion = GameObject.Instantiate<GameObject>(explosionPrefab);
            var t = explosion.transform;
            t.position = cachedTransform.position;

            ParticleSystem ps = explosion.GetComponent<ParticleSystem>();
            if (ps && !ps.playOnAwake)
            {
                ps.Play();
            }

            // The effect object is removed after five seconds, whether or not its particles have
            // finished.
            GameObject.Destroy(explosion, 5);
        }

        if (AudioManager.instance && explosionSounds != null && explosionSounds.Length > 0)
        {
            var clip = explosionSounds[UnityEngine.Random.Range(0, explosionSounds.Length)];
            if (clip)
                AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
        }

        if (exploded != null)
            exploded(cachedTransform.position);
    }

    void Update()
    {
        if (cachedTransform.position.y <= 0)
        {
            GameObject.Destroy(gameObject);
        }

        //rotate grenade according to speed so we can see grenade rolling and
        //spinning in the air
        if (grenadeTransform && rigidBody)
        {
            var velocity = rigidBody.velocity;
            if (velocity.sqrMagnitude > 0)
                grenadeTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
        }
    }
}
