using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Only the server instance reacts to collisions; client copies of the asteroid do nothing here.
/// </summary>
public class DestroyByContact : NetworkBehaviour
{
    public float impactForce;
    public float impactRadius;
    public int damage;

    // Collision handler for "solid" asteroids
    private void OnCollisionEnter2D(Collision2D collision2D)
    {
        // Allow server to make Gameplay decisions
        if (isServer)
        {
            // Find the GameController
            GameObject gameController = GameObject.FindWithTag("GameController");

            // If found, trigger the explosion
            if (gameController != null)
            {
                GameController control = gameController.GetComponent<GameController>();
                
                // Display the explosion effect
                control.RpcCreateExplosion(transform.position, transform.rotation);

                // Apply the explosion's damage and force to players within its radius
                control.ExplosionDamagePlayerServer(transform.position, impactRadius, impactForce, damage);

                // Destroy the asteroid
                Destroy(gameObject);
            }
            else
            {
                // Without a GameController the asteroid stays in place, so each later collision
                // runs this check again.
                Debug.Log("GameController not found!");
            }
        }
    }
}
