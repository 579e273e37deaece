/*
 * On the server only, touching an object tagged GoalBlue or GoalRed scores that tag and then
 * resets the ball and players.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class DestroyByContactWithGoal : NetworkBehaviour
{
    void OnTriggerEnter2D(Collider2D collider2d)
    {
        if (isServer)
        {
            if (collider2d.gameObject.CompareTag("GoalBlue") || collider2d.gameObject.CompareTag("GoalRed"))
            {
                GameState gameState = FindObjectOfType<GameState>();
                if (gameState == null)
                {
                    Debug.LogError("GameState not found!");
                    return;
                }
                // Outside the Match phase the reset still happens, but nothing is scored.
                if (gameState.gamePhase == GameState.Phase.Match)
                {
                    gameState.ScoreGoal(collider2d.gameObject.tag);
                }
                gameState.ResetBallAndPlayersServer();
            }
        }
    }
}
