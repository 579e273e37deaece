/*
 * Lets a networked object's 2D collider pass through the collider of the object that spawned it,
 * and can restore collision after a delay. The server and each client run the same steps: find the
 * spawner by the synced id, ignore the collider pair, then start the restore coroutine if a
 * duration is set.
 */
using System.Collections;
using UnityEngine.Networking;
using UnityEngine;

public class IgnoreCollisionWithSpawner : NetworkBehaviour
{
    public float duration;

    [SyncVar]
    public NetworkInstanceId spawnedBy;

    public override void OnStartServer()
    {
        base.OnStartServer();
        var obj = NetworkServer.FindLocalObject(spawnedBy);

        IgnoreCollision(obj);

        // A duration of zero keeps collision ignored for the object's whole lifetime.
        if(duration != 0)
        {
            StartCoroutine(UnignoreCollisionAfterDuration(obj, duration));
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        var obj = ClientScene.FindLocalObject(spawnedBy);

        IgnoreCollision(obj);

        if (duration != 0)
        {
            StartCoroutine(UnignoreCollisionAfterDuration(obj, duration));
        }
    }

    private void IgnoreCollision(GameObject obj)
    {
        if(obj != null)
        {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), obj.GetComponent<Collider2D>());
        }
    }

    private IEnumerator UnignoreCollisionAfterDuration(GameObject obj, float duration)
    {
        yield return new WaitForSeconds(duration);

        // The spawner may be destroyed during the wait, and Unity's null check then skips
        // restoring collision.
        if (obj != null)
        {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), obj.GetComponent<Collider2D>(), false);
        }
    }
}
