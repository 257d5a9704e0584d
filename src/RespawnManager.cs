/*
 * Moves the player between two states. On death it sets the "Death" input map, shows the respawn
 * menu, locks the camera and frees the cursor. On respawn it reverses each step before
 * PlayerHability.Respawn runs.
 */
using UnityEngine;

public class RespawnManager : MonoBehaviour
{
    [SerializeField] private GameObject respawnMenu;

    public void OnPlayerDeath()
    {
        UIManager._instance.player.GetComponent<PlayerController>().playerInput.SwitchCurrentActionMap("Death");
        respawnMenu.SetActive(true);
        UIManager._instance.player.GetComponent<PlayerController>().LockCamera();
        UIManager._instance.player.GetComponent<PlayerController>().DelockCursor();
    }

    public void OnRespawn()
    {
        UIManager._instance.player.GetComponent<PlayerController>().playerInput.SwitchCurrentActionMap("Player");
        respawnMenu.SetActive(false);

        UIManager._instance.player.GetComponent<PlayerController>().DelockCamera();
        UIManager._instance.player.GetComponent<PlayerController>().LockCursor();

        UIManager._instance.player.GetComponent<PlayerHability>().Respawn();
    }
}
