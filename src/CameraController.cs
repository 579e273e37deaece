using UnityEngine;

public partial class CameraController : MonoBehaviour
{
    private GameObject player;
    private Vector3 originalPosition;
    private Vector3 offset;

    /// <summary>
    /// Only the Z of this starting position is reused, as the camera depth kept by AttachToPlayer.
    /// </summary>
    private void Start()
    {
        originalPosition = transform.position; // Store original position
        
    }

    public void AttachToPlayer(GameObject player)
    {
        this.player = player;
        // Reset position to player's position with original Z offset
        transform.position = new Vector3(player.transform.position.x, player.transform.position.y, originalPosition.z);
        // The camera was just moved onto the player's X and Y, so the offset is depth only. For
        // example, a camera Z of -10 and a player Z of 0 give (0, 0, -10).
        offset = transform.position - this.player.transform.position;
    }

    /// <summary>
    /// LateUpdate runs after this frame's Update calls, so the camera uses the player's position
    /// for the current frame.
    /// </summary>
    private void LateUpdate()
    {
        // Update camera position only if player exists; otherwise, maintain original position
        if (player != null)
        {
            transform.position = player.transform.position + offset;
        }
    }
}
