/*
 * On the server, waits the configured delay after the object starts, then asks the spawning
 * player's controller to create Mirv payloads from this object's position, rotation and velocity,
 * and destroys the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public class SpawnMirvPayload : NetworkBehaviour {
	public float delay;
	public NetworkInstanceId spawnedBy;

	public override void OnStartServer() {
		StartCoroutine (DelayedSpawn (delay));
	}

	IEnumerator DelayedSpawn(float delay) {
		yield return new WaitForSeconds (delay);

		// spawnedBy must still resolve to a server object with a PlayerController when the delay
		// ends.
		var playerController = NetworkServer.FindLocalObject (spawnedBy).GetComponent<PlayerController> ();
		var rb = gameObject.GetComponent<Rigidbody2D> ();
		playerController.RpcCreateMirvPayloads (gameObject.transform.position, gameObject.transform.rotation, rb.velocity);
		Destroy (gameObject);
	}
}
