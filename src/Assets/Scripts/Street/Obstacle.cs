/*
 * Moves the object along its local forward axis at speed times a world multiplier floored at 1,
 * and destroys it past z −45.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public float speed;

    private void Update()
    {
        float multiplier = Mathf.Max(1f, GameManager.WorldSpeedMultiplier);
        transform.Translate(Vector3.forward * speed * multiplier * Time.deltaTime);
        if (transform.position.z < -45f) Destroy(gameObject);
    }
}
