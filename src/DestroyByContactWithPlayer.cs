using UnityEngine;
using UnityEngine.Networking;

public class DestroyByContactWithPlayer : NetworkBehaviour
{
    public int damage;

    void OnCollisionEnter2D(Collision2D collision2D)
    {
        //Destroys this object once it comes into contact with a player
        if (isServer) // Check if on server
        {
            // A Player-tagged object must have a PlayerController, or GetComponent returns null
            // here.
            if (collision2D.gameObject.tag.Equals("Player"))
            {
                //Inflict damage on player
                collision2D.gameObject.GetComponent<PlayerController>().TakeDamage(damage);
                // Damage is applied before this object is destroyed.
                Destroy(gameObject);
            }
        }
    }
}
