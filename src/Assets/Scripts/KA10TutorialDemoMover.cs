/*
 * Moves its object toward negative Z each frame at speed times the world speed multiplier, never
 * below 1x, and destroys it once 8 m behind runner.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KA10TutorialDemoMover : MonoBehaviour
{
    public float speed = 10f;
    public Transform runner;

    void Update()
    {
        transform.position += Vector3.back * speed
            * Mathf.Max(1f, GameManager.WorldSpeedMultiplier) * Time.deltaTime;
        if (runner != null && transform.position.z < runner.position.z - 8f)
            Destroy(gameObject);
    }
}
