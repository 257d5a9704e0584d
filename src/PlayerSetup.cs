/*
 * Gives only the local player its own UI, created from a prefab when the client starts and bound
 * to this player object, and destroys that UI when the component is disabled.
 */
using UnityEngine;
using Mirror;
using Cinemachine;

public class PlayerSetup : NetworkBehaviour
{

    [SerializeField]
    GameObject playerUIPrefab;
    GameObject playerUIInstance;

    private void Update()
    {
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (isLocalPlayer)
        {
            Debug.Log("Dans le Onstart du player");
            playerUIInstance = Instantiate(playerUIPrefab);


            playerUIInstance.GetComponent<UIManager>().SetPlayer(this.gameObject);
        }
    }

    private void OnDisable()
    {
        Destroy(playerUIInstance);
    }
}
