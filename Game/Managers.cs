/*
 * Keeps one Managers object as the static instance, destroying later duplicates and clearing the
 * reference on destruction.
 */
using UnityEngine;

public class Managers : MonoBehaviour {
    public static Managers instance;

    void Awake() {
        if(instance != null) {
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;
    }

    void OnDestroy() {
        if(instance == this) {
            instance = null;
        }
    }
}
