/*
 * On the server, a player that touches this object picks it up, and the object is destroyed for
 * all clients. Trigger contact also asks the game controller to schedule a replacement pickup. If
 * no object is tagged as the game controller, the pickup stays in place.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PickupByContactWithPlayer : NetworkBehaviour {

	void OnCollisionEnter2D(Collision2D collision2D)
	{
		// Clients also receive this physics callback, so the isServer check keeps them from acting
		// on it.
		if (isServer && collision2D.gameObject.CompareTag("Player"))
		{
			collision2D.gameObject.GetComponent<PlayerController>().PickUp(gameObject);
			NetworkServer.Destroy(gameObject);
		}
	}

	void OnTriggerEnter2D(Collider2D collider2D)
	{
		if (isServer && collider2D.gameObject.CompareTag("Player"))
		{
		    GameObject gameControllerObject = GameObject.FindWithTag("GameController");
		    if (gameControllerObject != null)
		    {
		        // This object is handed over for respawn before it is destroyed.
		        gameControllerObject.GetComponent<GameController>().DelayedSpawnPickupServer(gameObject);
		        
                collider2D.gameObject.GetComponent<PlayerController>().PickUp(gameObject);
		        NetworkServer.Destroy(gameObject);
		    }
		    else
		    {
                Debug.Log("GameController not found!");
            }		    
		}		
	}

}
