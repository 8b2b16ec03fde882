/*
 * Bobs the object along an axis around the local position captured in Awake.
 */
using UnityEngine;

public class CursorOscillation : MonoBehaviour
{

    private Vector3 initialLocalPos;

    public Vector3 axis = Vector3.right;
    public float speed = 1.0f;
    public float amplitude = 1.0f;
    public float offset = 1.0f;

    void Awake()
    {
        this.initialLocalPos = transform.localPosition;
        this.Oscillate();
    }

    void Start()
    {
        Oscillate();
    }

    void Update()
    {
        Oscillate();
    }

    private void Oscillate()
    {
        // Swing spans axis*(offset±amplitude) from the start; the defaults give 0 to 2 units.
        transform.localPosition = initialLocalPos + axis * offset + axis * Mathf.Sin(Time.time * speed) * amplitude;
    }
}
