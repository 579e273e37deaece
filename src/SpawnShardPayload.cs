/*
 * On every 2D collision, and only on the server, asks the spawning player's controller to create a
 * shard payload at this object's position and rotation; the object is not destroyed here.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SpawnShardPayload : NetworkBehaviour {

	public NetworkInstanceId spawnedBy;

	void OnCollisionEnter2D(Collision2D collision2D) {
		if (!isServer)
			return;

		var playerController = NetworkServer.FindLocalObject (spawnedBy).GetComponent<PlayerController> ();
		playerController.RpcCreateShardPayload (gameObject.transform.position, gameObject.transform.rotation);
	}
}
