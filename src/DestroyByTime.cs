using UnityEngine;

public class DestroyByTime : MonoBehaviour
{
    //Used to delete explosion graphics after they've been rendered
    public float lifetime;

    void Start()
    {
        // Lifetime is in seconds from Start. A value of 0 destroys the object at the end of the
        // current frame.
        Destroy(gameObject, lifetime);
    }
}
