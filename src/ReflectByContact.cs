using UnityEngine;

public class ReflectByContact : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Only collisions with objects tagged "Obstacle" change the rotation.
        if (collision.gameObject.tag == "Obstacle")
        {
            Rigidbody2D rb = GetComponent<Rigidbody2D>();

            // Get the incoming angle
            float incomingAngle = Vector2.Angle(Vector2.up, rb.velocity);

            // Extend the angle to the full 0-360 range
            if (Vector3.Cross(Vector2.up, rb.velocity).z < 0)
            {
                incomingAngle = 360 - incomingAngle;
            }

            rb.rotation = incomingAngle; // Aligns the rotation with the velocity direction
        }
    }
}
