using UnityEngine;

public class FixedRotator : MonoBehaviour
{
    public float rotationSpeed;
    // Start is called before the first frame update
    void Start()
    {
        // This is set only once. Collisions or angular drag can change the spin afterward, and the
        // object needs a Rigidbody2D.
        GetComponent<Rigidbody2D>().angularVelocity = rotationSpeed; //Uses rigidbody angularVelocity so rotation runs through physics
    }
}
