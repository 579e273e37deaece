using UnityEngine;

public class FixedExpander : MonoBehaviour
{
    public float expansionSpeed;

    void Start()
    {
    }

    void Update()
    {
        // Multiplying by deltaTime makes growth per second. A speed of 2 adds 2 to each scale axis
        // every second, at any frame rate.
        float expansionScalar = expansionSpeed * Time.deltaTime; //Scales up in all directions so expansion is always 1:1 ratio
        transform.localScale += new Vector3(expansionScalar, expansionScalar, expansionScalar);
    }
}
