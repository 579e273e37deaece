using UnityEngine;

/// <summary>
/// Holds a per-object rotation speed set in the Inspector. Start does nothing with it.
/// </summary>
public class RandomRotator : MonoBehaviour
{
    public float rotationSpeed;

    // Start is called before the first frame update
    void Start()
    {
        
    }
}
